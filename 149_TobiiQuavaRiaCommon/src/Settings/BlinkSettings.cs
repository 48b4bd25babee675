/*
 * Holds optional minimum and maximum blink durations in milliseconds, serialized by data contract,
 * and raises a change notification whenever either is set. Each setter keeps the pair ordered by
 * moving the other bound, and OverrideBy copies in only the values another instance actually has.
 */
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Windows.Threading;

namespace Tobii.QuavaRia.Common.Settings
{
    /// <summary>
    /// Blink settings.
    /// </summary>
    [DataContract(Namespace = "")]
    public class BlinkSettings : SettingsBase, INotifyPropertyChanged,IOverridable<BlinkSettings>
    {
        /// <summary>
        /// Null means unset, and EmitDefaultValue=false leaves such members out of serialized
        /// output.
        /// </summary>
        private int? _minBlinkDurationMs;
        private int? _maxBlinkDurationMs;
        /// <summary>
        /// Gets a default blink setting object.
        /// </summary>
        public static BlinkSettings Default
        {
            get
            {
                // Each call builds a new instance, so callers can change it without affecting
                // others.
                BlinkSettings settings = new BlinkSettings();
                settings.SetDefaultValues();
                return settings;
            }
        }
        /// <summary>
        /// Set default blink settings.
        /// </summary>
        private void SetDefaultValues()
        {
            _minBlinkDurationMs = 100;
            _maxBlinkDurationMs = 1000;
        }
        /// <summary>
        /// Gets or sets the minumum blink duration in ms.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int? MinBlinkDurationMs 
        {
            get
            {
                return _minBlinkDurationMs;
            }
            set
            {
                _minBlinkDurationMs = value;
                OnPropertyChanged("MinBlinkDurationMs");
                // The lifted comparison is false when either side is null, so nothing is clamped
                // then. Example: with Min 100 and Max 1000, setting Min to 1500 sets Max to 1500
                // through its setter, which raises its own notification; that setter's reverse
                // check then fails, so there is no loop.
                if (MaxBlinkDurationMs < MinBlinkDurationMs)
                {
                    MaxBlinkDurationMs = MinBlinkDurationMs;
                }
            }
        }
        /// <summary>
        /// Gets or sets the Max Blink Duration.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int? MaxBlinkDurationMs
        {
            get
            {
                return _maxBlinkDurationMs;
            }
            set
            {
                _maxBlinkDurationMs = value;
                OnPropertyChanged("MaxBlinkDurationMs");
                if (MinBlinkDurationMs > MaxBlinkDurationMs)
                {
                    MinBlinkDurationMs = MaxBlinkDurationMs;
                }
            }
        }
      
        private void OnPropertyChanged(string propertyName)
        {
            // Copying the handler to a local means a subscriber removed between the check and the
            // call cannot cause a null invocation.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OverrideBy(BlinkSettings other)
        {
            if (other == null)
                return;

            // Max is applied before Min. With this at 100/1000 and other at 20/50, Max=50 first
            // pulls Min down to 50, then Min=20 gives 20/50.
            if (other.MaxBlinkDurationMs.HasValue)
                this.MaxBlinkDurationMs = other.MaxBlinkDurationMs.Value;

            if (other.MinBlinkDurationMs.HasValue)
                this.MinBlinkDurationMs = other.MinBlinkDurationMs.Value;
        }



    }
}
