/*
 * Permanent constraint that fails when the Windows release is above the attribute's upper bound.
 * Its level is computed once, in the constructor, through the release strategy.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Core.Constraints
{
    public class WindowsReleaseConstraint : IConstraint
    {
        private readonly WindowsReleaseConstraintAttribute _windowsReleaseConstraintAttribute;
        private readonly GetWindowsReleaseStrategy _getWindowsReleaseStrategy;
        
        public bool IsPermanent { get; } = true;

        public WindowsReleaseConstraint(WindowsReleaseConstraintAttribute windowsReleaseConstraintAttribute, GetWindowsReleaseStrategy getWindowsVersionStrategy)
        {
            _windowsReleaseConstraintAttribute = windowsReleaseConstraintAttribute;
            _getWindowsReleaseStrategy = getWindowsVersionStrategy;
            UpdateConstraintLevel();
        }

        public ConstraintLevel ConstraintLevel { get; private set; }

        public event EventHandler ConstraintLevelChanged
        {
            // Subscribing throws NotSupportedException; unsubscribing does nothing.
            add { throw new NotSupportedException(); }
            remove { }
        }

        private void UpdateConstraintLevel()
        {
            // Only an upper bound is checked: a release above WindowsUpperReleaseConstraint gives
            // FalseValue, an equal or lower one gives TrueValue.
            var windowsVersionConstraintNotSatisfied =
                _getWindowsReleaseStrategy.IsWindowsReleaseHigher(_windowsReleaseConstraintAttribute.WindowsUpperReleaseConstraint);

            ConstraintLevel = windowsVersionConstraintNotSatisfied
                ? _windowsReleaseConstraintAttribute.FalseValue
                : _windowsReleaseConstraintAttribute.TrueValue;
        }
    }
}
