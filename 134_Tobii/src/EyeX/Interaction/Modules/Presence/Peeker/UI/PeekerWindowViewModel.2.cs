/*
 * Holds the state of a blurred popup and exposes one boolean per state for bindings. Setting
 * Status raises change notifications for itself and for all four flags, so each bound flag updates
 * together.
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
        public BlurScreenSettings BlurScreenSettings
        {
            get;
            private set;
        }

        public BlurredPopupState Status
        {
            get { return _status; }
            set
            {
                // Setting the same value again raises no notifications.
                if (_status == value)
                    return;
                _status = value;
                OnPropertyChanged("Status");
                OnPropertyChanged("ShowSnooze");
                OnPropertyChanged("ShowUnknownPerson");
                OnPropertyChanged("ShowPeekerSnooze");
                OnPropertyChanged("ShowPeekerUnknownPerson");
            }
        }

        public bool ShowSnooze { get { return _status == BlurredPopupState.PrivacySnooze; } }
        public bool ShowUnknownPerson { get { return _status == BlurredPopupState.PrivacyWrongPerson; } }
        public bool ShowPeekerSnooze { get { return _status == BlurredPopupState.PeekerSnooze; } }
        public bool ShowPeekerUnknownPerson { get { return _status == BlurredPopupState.PeekerWrongPerson; } }

        protected void OnPropertyChanged(string name)
        {
            // The handler is copied first, so an unsubscribe between the check and the call cannot
            // leave a null delegate.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(name));
        }
    }
}
