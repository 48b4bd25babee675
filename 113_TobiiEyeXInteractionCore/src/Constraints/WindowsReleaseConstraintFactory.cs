/*
 * Creates a new WindowsReleaseConstraint for each attribute, all sharing the one injected release
 * strategy. Because each constraint evaluates in its constructor, the release is checked once per
 * constraint, at creation time.
 */
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Core.Constraints
{
    public class WindowsReleaseConstraintFactory : IConstraintFactory<WindowsReleaseConstraintAttribute>
    {
        private readonly GetWindowsReleaseStrategy _getWindowsReleaseStrategy;

        public WindowsReleaseConstraintFactory(GetWindowsReleaseStrategy getWindowsReleaseStrategy)
        {
            _getWindowsReleaseStrategy = getWindowsReleaseStrategy;
        }

        public IConstraint CreateConstraint(WindowsReleaseConstraintAttribute constraintAttribute)
        {
            return new WindowsReleaseConstraint(constraintAttribute, _getWindowsReleaseStrategy);
        }
    }
}
