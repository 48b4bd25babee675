using Moq;
using Tobii.Experience.Streaming.Domain.CommandInterfaces.FaceIdEnrollment;
using Tobii.Experience.Streaming.Domain.Streams.Device.FaceIdState;
using Xunit;

namespace Tobii.Experience.Streaming.Domain.Tests
{
    public class FaceIdEnrollmentHandlerTests
    {
        [Fact]
        public void UserIdSentToTheDeviceIsAFixedFunctionOfTheUserName()
        {
            // The same name must give the same id in every process, whatever its bitness or hashing.
            var actions = new Mock<IFaceIdStateActions>();
            var state = new FaceIdStateData();
            actions.Setup(a => a.GetState(out state)).Returns(true);
            actions.Setup(a => a.SetParameters(It.IsAny<FaceIdParameters>())).Returns(true);

            new FaceIdEnrollmentHandler(actions.Object, "jane.doe", true);

            actions.Verify(a => a.SetParameters(It.Is<FaceIdParameters>(p => p.userId == 3486765178u)));
        }
    }
}
