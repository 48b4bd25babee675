/*
 * Contract for a state provider and getter that publishes firmware update progress, either with a
 * message or with current and upgrade versions.
 */
using Tobii.EyeX.Common.FirmwareUpdateContract;
using Tobii.EyeX.Framework.States;

namespace Tobii.EyeX.EyeTracking.DevicesCommunication
{
    public interface IFirmwareUpgradeStateSignaller : IStateProvider, IStateGetter
    {
        void Signal(FirmwareUpdateInformation.UpdateState state, string message = null);
        void Signal(FirmwareUpdateInformation.UpdateState state, string currentVersion, string upgradeVersion);
    }
}
