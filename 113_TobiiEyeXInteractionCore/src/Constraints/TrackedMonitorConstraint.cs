/*
 * Reports whether the eye tracker is bound to a screen. A tracked screen index of -1 maps to the
 * attribute's FalseValue and a Fail justification, and any other index maps to TrueValue and Ok.
 * Both values are computed in the constructor and again on every TrackedDisplaySettingsChanged
 * event. Each property raises its change event only when its value actually differs.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.TemporaryCommon;

namespace Tobii.EyeX.Interaction.Core.Constraints
{
    public sealed class TrackedMonitorConstraint : IJustifyingConstraint<TrackedMonitorStatus>
    {
        private readonly IEyeTrackingScreenProvider _eyeTrackingScreenProvider;
        private readonly TrackedMonitorConstraintAttribute _trackedMonitorConstraintAttribute;

        private ConstraintLevel _constraintLevel;

        private TrackedMonitorStatus _justification;

        public ConstraintLevel ConstraintLevel
        {
            get { return _constraintLevel;}
            // Publicly settable; assigning the current value raises nothing.
            set
            {
                if (value == _constraintLevel)
                {
                    return;
                }

                _constraintLevel = value;
                ConstraintLevelChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsPermanent => false;

        public event EventHandler ConstraintLevelChanged;
        public event EventHandler JustificationChanged;

        public TrackedMonitorStatus Justification
        {
            get { return _justification; }
            set
            {
                if (value == _justification)
                {
                    return;
                }

                _justification = value;
                JustificationChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public TrackedMonitorConstraint(IEyeTrackingScreenProvider eyeTrackingScreenProvider, TrackedMonitorConstraintAttribute trackedMonitorConstraintAttribute)
        {
            _eyeTrackingScreenProvider = eyeTrackingScreenProvider;
            _trackedMonitorConstraintAttribute = trackedMonitorConstraintAttribute;

            // Evaluated before subscribing so the initial values exist; no handler can be attached
            // yet, so these first assignments notify nobody.
            SetConstraintLevel();
            SetJustification();

            _eyeTrackingScreenProvider.TrackedDisplaySettingsChanged += EyeTrackingScreenProviderOnTrackedDisplaySettingsChanged;
        }

        private void EyeTrackingScreenProviderOnTrackedDisplaySettingsChanged(object sender, TrackedScreenAndDisplayConfigurationEventArgs args)
        {
            SetConstraintLevel();
            SetJustification();
        }

        private void SetConstraintLevel()
        {
            // Only -1 means untracked; any other index, including other negatives, counts as
            // tracked.
            ConstraintLevel =
                (_eyeTrackingScreenProvider.TrackedScreenIndex == -1
                    ? _trackedMonitorConstraintAttribute.FalseValue
                    : _trackedMonitorConstraintAttribute.TrueValue);
        }

        private void SetJustification()
        {
            Justification = _eyeTrackingScreenProvider.TrackedScreenIndex == -1 ? TrackedMonitorStatus.Fail : TrackedMonitorStatus.Ok;
        }
    }
}
