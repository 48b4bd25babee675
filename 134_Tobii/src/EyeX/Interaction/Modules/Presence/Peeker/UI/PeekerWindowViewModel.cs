/*
 * Holds the blur settings and the current popup state for binding. Setting Status raises change
 * notices for Status and for the four flags derived from it, and each flag is true for exactly one
 * state.
 */
using System.ComponentModel;
using Tobii.EyeX.Interaction.Settings.Configuration.Presence;

namespace Tobii.EyeX.Interaction.Modules.Presence.Peeker.UI
{
    public class PeekerWindowViewModel : INotifyPropertyChanged
    {
        private BlurredPopupState _status;

        public PeekerWindowViewModel(BlurScreenSettings blurScreenSettings)
        {
            BlurScreenSettings = blurScreenSettings;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public BlurScreenSettings BlurScreenSettings { get; private set; }

        public BlurredPopupState Status
        {
            get => _status;
            set
            {
                // Assigning the same value raises no notices.
                if (_status == value) return;
                _status = value;
                OnPropertyChanged("Status");
                OnPropertyChanged("ShowSnooze");
                OnPropertyChanged("ShowUnknownPerson");
                OnPropertyChanged("ShowPeekerSnooze");
                OnPropertyChanged("ShowPeekerUnknownPerson");
            }
        }

        public bool ShowSnooze => _status == BlurredPopupState.PrivacySnooze;

        public bool ShowUnknownPerson => _status == BlurredPopupState.PrivacyWrongPerson;

        public bool ShowPeekerSnooze => _status == BlurredPopupState.PeekerSnooze;

        public bool ShowPeekerUnknownPerson => _status == BlurredPopupState.PeekerWrongPerson;

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
