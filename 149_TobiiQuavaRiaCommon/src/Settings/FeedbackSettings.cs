/*
 * Holds feedback display settings in which every value is nullable. An instance can therefore hold
 * either a full set of values or only the values that should change. Default returns a new, fully
 * populated instance on every read. OverrideBy copies each non-null value from another instance
 * through the property setters, so the usual change notifications fire. Because EmitDefaultValue
 * is false, unset values are left out of serialized data and read back as null.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Windows.Media;

namespace Tobii.QuavaRia.Common.Settings
{
    [DataContract(Namespace = "")]
    public class FeedbackSettings : SettingsBase, INotifyPropertyChanged, IOverridable<FeedbackSettings>
    {
        /// <summary>
        /// A null field means not set: OverrideBy does not copy it from another instance, and
        /// serialization omits it.
        /// </summary>
        private DwellFeedbackType?   _dwellFeedbackType;
        private StaticFeedbackType?  _staticFeedbackType;
        private Color?               _feedbackColor;
        private double?              _feedbackSize;
        private double?              _feedbackOpacity;
        private bool?                _showActivationBox;

        public static FeedbackSettings Default
        {
            get
            {
                var settings = new FeedbackSettings();
                // Fields are written directly, so no PropertyChanged is raised; no handler can be
                // attached to this new instance yet anyway.
                settings.SetDefaultValues();
                return settings;
            }
        }

        private void SetDefaultValues()
        {
            _dwellFeedbackType  = Tobii.QuavaRia.Common.Settings.DwellFeedbackType.Clock;
            _staticFeedbackType = Tobii.QuavaRia.Common.Settings.StaticFeedbackType.PulsatingDot;
            _feedbackSize       = 50;
            _feedbackOpacity    = 0.4;
            _feedbackColor      = Colors.Red;
            _showActivationBox  = true;
        }

        [DataMember(EmitDefaultValue=false)]
        public DwellFeedbackType? DwellFeedbackType
        {
            get
            {
                return _dwellFeedbackType;
            }
            set
            {
                _dwellFeedbackType = value;
                // Raised on every assignment, even when the new value equals the old one.
                OnPropertyChanged(FeedbackProperty.DwellFeedbackType.ToString());
            }
        }

        [DataMember(EmitDefaultValue = false)]
        public StaticFeedbackType? StaticFeedbackType
        {
            get
            {
                return _staticFeedbackType;
            }
            set
            {
                _staticFeedbackType = value;
                OnPropertyChanged(FeedbackProperty.StaticFeedbackType.ToString());
            }
        }

        [DataMember(EmitDefaultValue = false)]
        public double? FeedbackSize
        {
            get
            {
                return _feedbackSize;
            }
            set
            {
                _feedbackSize = value;
                OnPropertyChanged(FeedbackProperty.FeedbackSize.ToString());
            }
        }

        [DataMember(EmitDefaultValue = false)]
        public double? FeedbackOpacity
        {
            get
            {
                return _feedbackOpacity;
            }
            set
            {
                _feedbackOpacity = value;
                OnPropertyChanged(FeedbackProperty.FeedbackOpacity.ToString());
            }
        }

        [DataMember(EmitDefaultValue = false)]
        public Color? FeedbackColor
        {
            get
            {
                return _feedbackColor;
            }
            set
            {
                _feedbackColor = value;
                OnPropertyChanged(FeedbackProperty.FeedbackColor.ToString());
            }
        }

        [DataMember(EmitDefaultValue = false)]
        public bool? ShowActivationBox
        {
            get
            {
                return _showActivationBox;
            }
            set
            {
                // Unlike the other setters, this one raises PropertyChanged only when the value
                // differs, which includes a change to or from null.
                if (value != _showActivationBox)
                {
                    _showActivationBox = value;

                    OnPropertyChanged(FeedbackProperty.ShowActivationBox.ToString());
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // The local copy keeps the check and the call on the same handler list if a subscriber
            // detaches in between.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// The setters pass these names through ToString as the PropertyChanged name, so each
        /// member must match its property name; renaming a property needs the matching member
        /// renamed.
        /// </summary>
        public enum FeedbackProperty
        {
            DwellFeedbackType,
            StaticFeedbackType,
            FeedbackSize,
            FeedbackOpacity,
            FeedbackColor,
            ShowActivationBox,

        }

        /// <summary>
        /// Example: this holds FeedbackSize 50 and ShowActivationBox true, and other holds
        /// FeedbackSize null, FeedbackOpacity 0.8 and ShowActivationBox true. The result keeps size
        /// 50 and takes opacity 0.8. PropertyChanged is raised for FeedbackOpacity, and for
        /// ShowActivationBox only if it changed. A null other leaves everything as is.
        /// </summary>
        public void OverrideBy(FeedbackSettings other)
        {
            if (other == null)
            {
                return;
            }

            if (other.DwellFeedbackType != null)
            {
                DwellFeedbackType = other.DwellFeedbackType;
            }

            if (other.StaticFeedbackType != null)
            {
                StaticFeedbackType = other.StaticFeedbackType;
            }

            if (other.FeedbackSize != null)
            {
                FeedbackSize = other.FeedbackSize;
            }

            if (other.FeedbackOpacity != null)
            {
                FeedbackOpacity = other.FeedbackOpacity;
            }

            if (other.FeedbackColor != null)
            {
                FeedbackColor = other.FeedbackColor;
            }
            if (other.ShowActivationBox != null)
            {
                ShowActivationBox = other.ShowActivationBox;
            }
        }
    }
}
