/*
 * Keeps the state of a blurred popup window and notifies bound views when it changes. Setting
 * Status raises change notifications for Status and for the four derived flags, so those flags
 * stay in step with the one stored state, and at most one flag is true.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Tobii.EyeX.Interaction.Settings.Configuration.Presence;

namespace Tobii.EyeX.Interaction.Modules.Presence.Peeker.UI
{
    public class PeekerWindowViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The four Show flags read this field directly.
        /// </summary>
        private BlurredPopupState _status;
        public PeekerWindowViewModel(BlurScreenSettings blurScreenSettings)
        {
            BlurScreenSettings = blurScreenSettings;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public BlurScreenSettings BlurScreenSettings { get; private set; }
        public BlurredPopupState Status
        { 
            get
            {
                return _status;
            }
            set {
                // Equal values return early, so no notifications are raised.
                if (_status == value) return;
                _status = value;
                OnPropertyChanged(nameof(Status));
                OnPropertyChanged(nameof(ShowSnooze));
                OnPropertyChanged(nameof(ShowUnknownPerson));
                OnPropertyChanged(nameof(ShowPeekerSnooze));
                OnPropertyChanged(nameof(ShowPeekerUnknownPerson));
            }
        }

        /// <summary>
        /// For example, PeekerSnooze makes only ShowPeekerSnooze true.
        /// </summary>
        public bool ShowSnooze => _status == BlurredPopupState.PrivacySnooze;
        public bool ShowUnknownPerson => _status == BlurredPopupState.PrivacyWrongPerson;
        public bool ShowPeekerSnooze => _status == BlurredPopupState.PeekerSnooze;
        public bool ShowPeekerUnknownPerson => _status == BlurredPopupState.PeekerWrongPerson;

        protected void OnPropertyChanged(string name)
        {
            // When no handler is subscribed, nothing is raised.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
