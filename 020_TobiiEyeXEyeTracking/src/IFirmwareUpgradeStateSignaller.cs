/*
 * Contract that signals firmware update states, with an optional message or a current and upgrade
 * version, and exposes that state as a state provider and getter.
 */
namespace Tobii.EyeX.EyeTracking
{
    using Common.FirmwareUpdateContract;

    using Framework.States;

    public interface IFirmwareUpgradeStateSignaller : IStateProvider, IStateGetter
    {
        void Signal(FirmwareUpdateInformation.UpdateState state, string message = null);

        void Signal(FirmwareUpdateInformation.UpdateState state, string currentVersion, string upgradeVersion);
    }
}
