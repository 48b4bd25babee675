/*
 * Compares the running Windows release against an upper bound once, at construction, and keeps the
 * resulting level for its whole lifetime.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;


namespace Tobii.EyeX.Interaction.Foundation.Constraints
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
        /// <summary>
        /// Subscribing throws NotSupportedException, so callers must treat this constraint as
        /// permanent rather than listen for changes; removing a handler does nothing.
        /// </summary>
        public event EventHandler ConstraintLevelChanged { add { throw new NotSupportedException(); } remove { } }

        private void UpdateConstraintLevel()
        {
            var windowsReleaseHigher = _getWindowsReleaseStrategy.IsWindowsReleaseHigher(_windowsReleaseConstraintAttribute.WindowsUpperReleaseConstraint);
            // The mapping is inverted: a release the strategy reports as higher than
            // WindowsUpperReleaseConstraint gives FalseValue, and otherwise the result is
            // TrueValue.
            ConstraintLevel = windowsReleaseHigher ? _windowsReleaseConstraintAttribute.FalseValue : _windowsReleaseConstraintAttribute.TrueValue;
        }
    }
}
