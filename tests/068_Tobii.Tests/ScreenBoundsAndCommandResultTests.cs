using Tobii.EyeX.Common.Ioc;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Server.Common;
using Tobii.Interaction.Framework;
using Xunit;

namespace Tobii.EyeX.Engine.Tests
{
    /// <summary>
    /// A client connected to the started engine reads the screen bounds and sends commands.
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
