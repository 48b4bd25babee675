/*
 * Creates a WindowsReleaseConstraint per attribute and passes the same release strategy to each.
 * Every constraint queries that strategy once, in its own constructor, so the release check runs
 * again for each created constraint.
 */
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;


namespace Tobii.EyeX.Interaction.Foundation.Constraints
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
