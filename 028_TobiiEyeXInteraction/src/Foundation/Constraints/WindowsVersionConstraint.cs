/*
 * Decides once, at construction, whether the running Windows version lies within an attribute's
 * minimum and maximum. It exposes the result as a High or Low level plus a supported or
 * unsupported justification. It uses High and Low directly rather than values taken from the
 * attribute.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Foundation.Constraints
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
            get => _constraintLevel;
            set {
                if (value == _constraintLevel)
                    return;

                _constraintLevel = value;
                ConstraintLevelChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler JustificationChanged;

        public WindowsVersionSupportedStatus Justification {
            get => _justification;
            set {
                if (value == _justification) 
                    return;
                
                _justification = value;
                JustificationChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public WindowsVersionConstraint(WindowsVersionConstraintAttribute windowsVersionConstraintAttribute, IGetWindowsVersionStrategy getWindowsVersionStrategy)
        {
            // The enum values are compared numerically, so this check relies on their declared
            // order. It runs before any field is set, so an invalid attribute produces no
            // constraint.
            if (windowsVersionConstraintAttribute.WindowsMaxVersion < windowsVersionConstraintAttribute.WindowsMinVersion)
            {
                throw new ArgumentException("Windows max version is less than Windows min version");
            }

            _windowsVersionConstraintAttribute = windowsVersionConstraintAttribute;
            _getWindowsVersionStrategy = getWindowsVersionStrategy;

            SetConstraintLevel();
            SetJustification();
        }

        private void SetConstraintLevel()
        {
            // None as the minimum means no lower bound, and Latest as the maximum means no upper
            // bound. Either one skips the strategy call, so None..Latest always gives High.
            var isMinVersionOrHigher = _windowsVersionConstraintAttribute.WindowsMinVersion == WindowsVersionEnum.None || _getWindowsVersionStrategy.IsWindowsVersionOrHigher(_windowsVersionConstraintAttribute.WindowsMinVersion);
            var isMaxVersionOrLower = _windowsVersionConstraintAttribute.WindowsMaxVersion == WindowsVersionEnum.Latest || _getWindowsVersionStrategy.IsWindowsVersionOrLower(_windowsVersionConstraintAttribute.WindowsMaxVersion);
            // Writes the field directly rather than through the setter, so no
            // ConstraintLevelChanged is raised; during construction there are no subscribers
            // anyway. Example: minimum None and a maximum that the strategy reports as exceeded
            // give true && false, so Low.
            _constraintLevel = isMinVersionOrHigher && isMaxVersionOrLower ? ConstraintLevel.High : ConstraintLevel.Low;

        }

        private void SetJustification()
        {
            // Must run after SetConstraintLevel because it reads _constraintLevel; High maps to
            // supported and Low to unsupported.
            Justification = _constraintLevel == ConstraintLevel.High ? WindowsVersionSupportedStatus.WindowsVersionSupported : WindowsVersionSupportedStatus.WindowsVersionUnsupported;
        }
    }
}
