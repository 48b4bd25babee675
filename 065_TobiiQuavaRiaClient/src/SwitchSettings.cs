using System;
using System.ComponentModel;
// ReSharper disable once RedundantExtendsListEntry
using System.Runtime.Serialization;


namespace Tobii.QuavaRia.Client
{
    /// <summary>
    /// Contains settings for hardware switch interaction
    /// </summary>
    [DataContract( Namespace = "" )]
    public sealed class SwitchSettings : SettingsBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SwitchSettings"/> class.
        /// </summary>
        public SwitchSettings()
        {
        }

        internal SwitchSettings(Common.Settings.SwitchSettings serverType)
        {
            if(serverType == null) throw new ArgumentNullException( "serverType" );

            ClickPressDurationMs = serverType.ClickPressDurationMs;
            ClickRepeatDurationMs = serverType.ClickRepeatDurationMs;
        }

        /// <summary>
        /// Resets all fields to their default values
        /// </summary>
        public void SetDefaultValues()
        {
            var defaults = Common.Settings.SwitchSettings.Default;
            _clickPressDurationMs = defaults.ClickPressDurationMs;
            _clickRepeatDurationMs = defaults.ClickRepeatDurationMs;
        }

        #region fields

        private int? _clickPressDurationMs;
        private int? _clickRepeatDurationMs;

        #endregion

        /// <summary>
        /// Gets or sets the length of the policyless pulse signal, in milliseconds.
        /// </summary>
        [DataMember]
        public int? ClickPressDurationMs
        {
            get
            {
                return _clickPressDurationMs;
            }
            set
            {
                _clickPressDurationMs = value;
                OnPropertyChanged( "ClickPressDurationMs" );
            }
        }

        /// <summary>
        /// Gets or sets the length the policyless click button needs to be pressed until it starts repeating.
        /// </summary>
        [DataMember]
        public int? ClickRepeatDurationMs
        {
            get
            {
                return _clickRepeatDurationMs;
            }
            set
            {
                _clickRepeatDurationMs = value;
                OnPropertyChanged( "ClickRepeatDurationMs" );
            }
        }

        /// <summary>
        /// Returns SwitchSettings object with default values
        /// </summary>
        public static SwitchSettings Default { get { return new SwitchSettings(Common.Settings.SwitchSettings.Default); } }

        #region INotifyPropertyChanged

        /// <summary>
        /// INotifyPropertyChanged implementation
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged( string propertyName ) {
            if( PropertyChanged != null ) {
                PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
            }
        }

        #endregion

        internal Common.Settings.SwitchSettings ToServerType() {
            return new Common.Settings.SwitchSettings
                   {
                       ClickPressDurationMs = ClickPressDurationMs,
                       ClickRepeatDurationMs = ClickRepeatDurationMs
                   };
        }

        /// <summary>
        /// Overrides this instance with the specified other instance.
        /// </summary>
        public void OverrideBy( SwitchSettings other )
        {
            if( other == null ) return; // no changes
            
            if(other.ClickPressDurationMs.HasValue)
            {
                ClickPressDurationMs = other.ClickPressDurationMs.Value;
            }
            if( other.ClickRepeatDurationMs.HasValue )
            {
                ClickRepeatDurationMs = other.ClickRepeatDurationMs.Value;
            }
        }
    }
}
