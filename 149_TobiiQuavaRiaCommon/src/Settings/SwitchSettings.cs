/*
 * Holds two nullable switch timings in milliseconds, where null means not set, and merges them
 * with OverrideBy like the other settings types. Default returns a new instance with both values
 * set to 0.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Tobii.QuavaRia.Common.Settings
{
    [DataContract(Namespace = "")]
    public class SwitchSettings : SettingsBase, INotifyPropertyChanged, IOverridable<SwitchSettings>
    {
        private int? _clickPressDurationMs;
        private int? _clickRepeatDurationMs;

        public static SwitchSettings Default
        {
            get
            {
                var settings = new SwitchSettings();
                settings.SetDefaultValues();
                return settings;
            }
        }

        private void SetDefaultValues()
        {
            // Zero is still a real value here. EmitDefaultValue only drops null, the default of
            // int?, so these zeros are serialized, and OverrideBy copies them.
            _clickPressDurationMs  = 0;
            _clickRepeatDurationMs = 0;
        }
        
        [DataMember(EmitDefaultValue = false)]
        public int? ClickPressDurationMs
        {
            get
            {
                return _clickPressDurationMs;
            }
            set
            {
                 _clickPressDurationMs = value;
                // The change name is a string literal, so it must be kept in step with the
                // property name by hand. It is raised on every set, whether or not the value
                // changed.
                OnPropertyChanged("ClickPressDurationMs");
            }
        }

        [DataMember(EmitDefaultValue = false)]
        public int? ClickRepeatDurationMs
        {
            get
            {
                return _clickRepeatDurationMs;
            }
            set
            {
                 _clickRepeatDurationMs = value;
                OnPropertyChanged("ClickRepeatDurationMs");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Only non-null values from other are copied, and a null other changes nothing; for
        /// example, other with ClickPressDurationMs 200 and ClickRepeatDurationMs null updates only
        /// the press duration.
        /// </summary>
        public void OverrideBy(SwitchSettings other)
        {
            if (other == null)
            {
                return;
            }

            if (other.ClickPressDurationMs != null)
            {
                ClickPressDurationMs = other.ClickPressDurationMs;
            }

            if (other.ClickRepeatDurationMs != null)
            {
                ClickRepeatDurationMs = other.ClickRepeatDurationMs;
            }
        }
    }
}
