using Tobii.EyeX.Common.Ioc;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Server.Common;
using Tobii.Interaction.Framework;
using Xunit;

namespace Tobii.EyeX.Engine.Tests
{
    /// <summary>
    /// A client connected to the started engine reads the screen bounds, the display size and the eye-tracking state, and sends commands.
    /// </summary>
    public partial class EngineStartTests
    {
        [Fact]
        public void A_client_reads_the_screen_bounds_as_a_rectangle()
        {
            StartEngine(new PropertyBagBuilder { { "JalmeTro_EmulateEyeTrackerUsingMouse", "false" } }.Build());
            var response = GetState(Connect(), 1, "eyeTracking.screenBounds");

            Assert.Equal(Composition.ResolveInstance<EyeTrackingConfigurationProvider>().ScreenBounds,
                response.GetValue<IPropertyBag>("Data").GetValue<IPropertyBag>("Data").GetValue<IPropertyBag>("screenBounds").ToRectangle());
        }

        [Fact]
        public void A_client_reads_the_display_size_and_the_whole_eye_tracking_state()
        {
            StartEngine(new PropertyBagBuilder { { "JalmeTro_EmulateEyeTrackerUsingMouse", "false" } }.Build());
            var connection = Connect();
            var displaySize = GetState(connection, 1, "eyeTracking.displaySize").GetValue<IPropertyBag>("Data").GetValue<IPropertyBag>("Data").GetValue<IPropertyBag>("displaySize");
            var eyeTracking = GetState(connection, 2, "eyeTracking").GetValue<IPropertyBag>("Data").GetValue<IPropertyBag>("Data").GetValue<IPropertyBag>("eyeTracking");

            // No tracker here: the size is the empty one, sent as its width and height.
            Assert.Equal(new[] { 0.0, 0.0 }, new[] { displaySize.GetValue<double>("Width"), displaySize.GetValue<double>("Height") });
            Assert.Equal(0.0, eyeTracking.GetValue<IPropertyBag>("displaySize").GetValue<double>("Width"));
            Assert.Equal(Composition.ResolveInstance<EyeTrackingConfigurationProvider>().ScreenBounds, eyeTracking.GetValue<IPropertyBag>("screenBounds").ToRectangle());
        }

        [Fact]
        public void A_created_profile_is_answered_with_success_and_a_refused_one_with_its_error()
        {
            StartEngine(new PropertyBagBuilder { { "JalmeTro_EmulateEyeTrackerUsingMouse", "false" } }.Build());
            var connection = Connect();

            Assert.Equal(ResultCode.Ok, Send(connection, 1, CommandType.CreateProfile, "ProfileName", "Reading").GetValue<ResultCode>("Result"));
            Assert.Equal(ResultCode.ProfileAlreadyExists, Send(connection, 2, CommandType.CreateProfile, "ProfileName", "Reading").GetValue<ResultCode>("Result"));
            Assert.Equal(ResultCode.InvalidArgument, Send(connection, 3, CommandType.CreateProfile, "ProfileName", "").GetValue<ResultCode>("Result"));
        }
    }
}
