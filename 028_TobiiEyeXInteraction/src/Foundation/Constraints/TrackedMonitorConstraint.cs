/*
 * Tracks whether an eye-tracked screen is known and turns that into a constraint level and a
 * justification status. Both are computed in the constructor and again whenever the screen
 * provider reports changed display settings. Each property raises its change event only when its
 * value actually changes.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.Tech.NETCommon.Displays;
using Tobii.EyeX.Interaction.TemporaryCommon;


namespace Tobii.EyeX.Interaction.Foundation.Constraints
{
    public sealed class TrackedMonitorConstraint : IJustifyingConstraint<TrackedMonitorStatus>
    {
        #region Fields
        private readonly IEyeTrackingScreenProvider _eyeTrackingScreenProvider;
        private readonly TrackedMonitorConstraintAttribute _trackedMonitorConstraintAttribute;

        private ConstraintLevel _constraintLevel;
        private TrackedMonitorStatus _justification;
        #endregion //Fields

        #region Public Properties
        public ConstraintLevel ConstraintLevel
        {
            get => _constraintLevel;
            set
            {
                if (value == _constraintLevel)
                    return;

                _constraintLevel = value;
                ConstraintLevelChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// False because the level is recomputed on every display settings change.
        /// </summary>
        public bool IsPermanent => false;
        #endregion //Public Properties

        #region Public Events
        public event EventHandler ConstraintLevelChanged;
        public event EventHandler JustificationChanged;
        #endregion //Public Events

        public TrackedMonitorStatus Justification
        {
            get => _justification;
            set
            {
                if (value == _justification)
                    return;

                _justification = value;
                JustificationChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        #region Constructors
        public TrackedMonitorConstraint(IEyeTrackingScreenProvider eyeTrackingScreenProvider, TrackedMonitorConstraintAttribute trackedMonitorConstraintAttribute)
        {
            _eyeTrackingScreenProvider = eyeTrackingScreenProvider;
            _trackedMonitorConstraintAttribute = trackedMonitorConstraintAttribute;

            // Both values are set before subscribing, so no handler runs during construction and
            // the first read already reflects the current screen.
            SetConstraintLevel();
            SetJustification();
            _eyeTrackingScreenProvider.TrackedDisplaySettingsChanged += EyeTrackingScreenProviderOnTrackedDisplaySettingsChanged;
        }
        #endregion //Constructors

        private void EyeTrackingScreenProviderOnTrackedDisplaySettingsChanged(object sender, TrackedScreenAndDisplayConfigurationEventArgs args)
        {
            // The level is updated before the justification, so ConstraintLevelChanged listeners
            // still see the previous Justification.
            SetConstraintLevel();
            SetJustification();
        }

        private void SetConstraintLevel()
        {
            // A TrackedScreenIndex of -1 means no tracked screen and gives the attribute's
            // FalseValue; any other index, including 0, gives TrueValue.
            ConstraintLevel = _eyeTrackingScreenProvider.TrackedScreenIndex == -1 ? _trackedMonitorConstraintAttribute.FalseValue : _trackedMonitorConstraintAttribute.TrueValue;
        }

        private void SetJustification()
        {
            Justification = _eyeTrackingScreenProvider.TrackedScreenIndex == -1 ? TrackedMonitorStatus.TrackedMonitorUnavailable : TrackedMonitorStatus.TrackedMonitorAvailable;
        }
    }
}
