/*
 * Constraint that passes when the Windows version lies in the attribute's inclusive min..max
 * range. It also exposes Supported or NotSupported as its justification. Both are computed in the
 * constructor. The public setters allow later changes, and each raises its event only when the
 * value actually differs.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Core.Constraints
{
    public class WindowsVersionConstraint : IJustifyingConstraint<WindowsVersionSupportedStatus>
    {
        private readonly WindowsVersionConstraintAttribute _windowsVersionConstraintAttribute;
        private readonly IGetWindowsVersionStrategy _getWindowsVersionStrategy;
        
        private ConstraintLevel _constraintLevel;
        private WindowsVersionSupportedStatus _justification;

        public bool IsPermanent => true;

        public event EventHandler ConstraintLevelChanged;
        
        public ConstraintLevel ConstraintLevel
        {
            get { return _constraintLevel; }
            set
            {
                // Returning early on an equal value means ConstraintLevelChanged fires only on a
                // real change.
                if (value == _constraintLevel)
                {
                    return;
                }

                _constraintLevel = value;
                ConstraintLevelChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler JustificationChanged;

        public WindowsVersionSupportedStatus Justification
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

        public WindowsVersionConstraint(WindowsVersionConstraintAttribute windowsVersionConstraintAttribute, IGetWindowsVersionStrategy getWindowsVersionStrategy)
        {
            // Rejects inverted ranges by enum order; equal min and max is allowed and limits the
            // range to one version.
            if (windowsVersionConstraintAttribute.WindowsMaxVersion < windowsVersionConstraintAttribute.WindowsMinVersion)
            {
                throw new ArgumentException("Windows max version is less than Windows min version");
            }

            _windowsVersionConstraintAttribute = windowsVersionConstraintAttribute;
            _getWindowsVersionStrategy = getWindowsVersionStrategy;
            // Order matters: SetJustification derives from _constraintLevel, so the level must be
            // set first.
            SetConstraintLevel();
            SetJustification();
        }

        private void SetConstraintLevel()
        {
            // None as min means no lower bound and Latest as max means no upper bound; with both,
            // the short-circuiting || passes without querying the strategy.
            var minVersion = _windowsVersionConstraintAttribute.WindowsMinVersion == WindowsVersionEnum.None ||
                             _getWindowsVersionStrategy.IsWindowsVersionOrHigher(_windowsVersionConstraintAttribute.WindowsMinVersion);
            var maxVersion = _windowsVersionConstraintAttribute.WindowsMaxVersion == WindowsVersionEnum.Latest ||
                             _getWindowsVersionStrategy.IsWindowsVersionOrLower(_windowsVersionConstraintAttribute.WindowsMaxVersion);

            // Writes the field directly, bypassing the setter, so no event is raised here.
            _constraintLevel = minVersion && maxVersion ? ConstraintLevel.Passed : ConstraintLevel.Failed;
        }

        private void SetJustification()
        {
            // Goes through the setter, but no handler can be attached during construction, so
            // nothing is notified.
            Justification = _constraintLevel == ConstraintLevel.Passed
                ? WindowsVersionSupportedStatus.Supported
                : WindowsVersionSupportedStatus.NotSupported;
        }
    }
}
