using Tobii.EyeX.Common;
using Tobii.EyeX.Common.FirmwareUpdateContract;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.EyeTracking.DevicesCommunication;
using Tobii.EyeX.Framework.States;
using Xunit;

namespace Tobii.EyeX.EyeTracking.Tests
{
    public class FirmwareUpgradeStateSignallerTests
    {
        [Fact]
        public void PublishesEachUpgradeStateWithTheVersionsOfAPendingUpgradeOnly()
        {
            var stateManager = new StateManager(new WindowsInstrumentation());
            var signaller = new FirmwareUpgradeStateSignaller(stateManager);
            IPropertyBag Published() => stateManager.GetStateValue<IPropertyBag>("signal.firmwareUpdate.firmwareUpdate");

            Assert.Equal(FirmwareUpdateInformation.UpdateState.Idle, Published().GetValue<FirmwareUpdateInformation.UpdateState>("State"));

            signaller.Signal(FirmwareUpdateInformation.UpdateState.Pending, "1.2.0", "1.3.0");
            Assert.Equal(FirmwareUpdateInformation.UpdateState.Pending, Published().GetValue<FirmwareUpdateInformation.UpdateState>("State"));
            Assert.Equal("1.3.0", Published().GetValue<string>("UpgradeVersion"));

            signaller.Signal(FirmwareUpdateInformation.UpdateState.FirmwareUpdateInProgress, "uploading");
            Assert.Equal("uploading", Published().GetValue<string>("ProcessMessage"));
            Assert.Equal(string.Empty, Published().GetValue<string>("CurrentVersion"));
            Assert.Equal(string.Empty, Published().GetValue<string>("UpgradeVersion"));
        }
    }
}
