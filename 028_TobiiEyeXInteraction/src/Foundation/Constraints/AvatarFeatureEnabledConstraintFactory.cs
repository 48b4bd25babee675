/*
 * Creates an AvatarFeatureEnabledConstraint per attribute and hands each the one IUserSettings
 * instance received at construction, so every constraint it produces watches the same settings
 * object and subscribes to its SettingsUpdated event.
 */
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Configuration;

namespace Tobii.EyeX.Interaction.Foundation.Constraints
{
    internal sealed class AvatarFeatureEnabledConstraintFactory : IConstraintFactory<AvatarFeatureEnabledConstraintAttribute>
    {
        private readonly IUserSettings _userStttings;

        public AvatarFeatureEnabledConstraintFactory(IUserSettings userStttings)
        {
            _userStttings = userStttings;
        }

        public IConstraint CreateConstraint(AvatarFeatureEnabledConstraintAttribute constraintAttribute)
        {
            return new AvatarFeatureEnabledConstraint(_userStttings, constraintAttribute);
        }
    }
}
