/*
 * Two bindable settings classes for an overlays region: one holds the trigger type, an optional
 * continuous-activation flag and an optional dwell time, and the other holds label text, opacity
 * and label and background visibility. Each setter stores the value and then raises a change
 * notification through the shared base class, naming the property with nameof so the name stays in
 * step with the property.
 */
using Briteza.Overlays.Core.Models;
using Briteza.Overlays.Core.Models.Overlays.Regions.Triggers;

namespace Briteza.Overlays.Player.Models.Region
{
    public class OverlaysRegionConfig : NotifyPropertyChangedBase
    {
        private TriggerType _triggerType;
        /// <summary>
        /// Nullable, so null is a third state, distinct from both true and false.
        /// </summary>
        private bool? _continuousActivation;
        /// <summary>
        /// Nullable, so null is kept apart from every number, including 0.
        /// </summary>
        private int? _dwellTime;

        public TriggerType TriggerType
        {
            get { return _triggerType; }
            set
            {
                // There is no equality check, so every assignment raises the notification, even
                // when the value is unchanged.
                _triggerType = value;
                RaisePropertyChanged(nameof(TriggerType));
            }
        }

        public bool? ContinuousActivation
        {
            get { return _continuousActivation; }
            set
            {
                _continuousActivation = value;
                RaisePropertyChanged(nameof(ContinuousActivation));
            }
        }

        public int? DwellTime
        {
            get { return _dwellTime; }
            set
            {
                _dwellTime = value;
                RaisePropertyChanged(nameof(DwellTime));
            }
        }
    }

    /// <summary>
    /// Until they are set, the label is null, the opacity is 0 and both visibility flags are false.
    /// </summary>
    public class OverlaysRegionUserInterface : NotifyPropertyChangedBase
    {
        private string _label;
        /// <summary>
        /// Stored as given; no range is enforced here.
        /// </summary>
        private double _opacity;
        private bool _showLabel;
        private bool _showBackground;

        public string Label
        {
            get { return _label; }
            set
            {
                _label = value;
                RaisePropertyChanged(nameof(Label));
            }
        }

        public bool ShowLabel
        {
            get { return _showLabel; }
            set
            {
                _showLabel = value;
                RaisePropertyChanged(nameof(ShowLabel));
            }
        }

        public bool ShowBackground
        {
            get { return _showBackground; }
            set
            {
                _showBackground = value;
                RaisePropertyChanged(nameof(ShowBackground));
            }
        }

        public double Opacity
        {
            get { return _opacity; }
            set
            {
                _opacity = value;
                RaisePropertyChanged(nameof(Opacity));
            }
        }
    }
}
