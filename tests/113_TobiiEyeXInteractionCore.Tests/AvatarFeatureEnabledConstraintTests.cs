using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Tobii.EyeX.Interaction.Foundation.Constraints;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Framework;
using Xunit;

namespace Tobii.EyeX.Interaction.Core.Tests
{
    /// <summary>
    /// The avatar constraint of the collaboration settings, made by the core's own constraint factories.
    /// </summary>
    public class AvatarFeatureEnabledConstraintTests
    {
        [Fact]
        public void A_feature_blocked_while_the_avatar_disables_attention_highlight_is_allowed_again_when_that_setting_is_turned_off()
        {
            var settings = TestSupport.CreateUserSettings(new InMemorySettingsProvider());
            var container = new WindsorContainer();
            container.Register(Component.For<IUserSettings>().Instance(settings));
            container.Install(new CoreConstraintsFactoriesInstaller());
            var constraint = new ContainerConstraintFactoryManager(container).GetConstraint(new AvatarFeatureEnabledConstraintAttribute
            {
                AvatarFeatureStatus = AvatarFeatureStatus.Off,
                TrueValue = ConstraintLevel.Enabled,
                FalseValue = ConstraintLevel.Disabled
            });

            settings.VCam.Avatar.Enabled = true;
            settings.VCam.Avatar.DisableAttentionHighlight = true;
            Assert.True(TestSupport.WaitUntil(() => constraint.ConstraintLevel == ConstraintLevel.Disabled), "blocked while the avatar is on");

            settings.VCam.Avatar.DisableAttentionHighlight = false;
            Assert.True(TestSupport.WaitUntil(() => constraint.ConstraintLevel == ConstraintLevel.Enabled), "allowed again once the setting is off");
        }
    }
}
