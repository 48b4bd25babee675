using Tobii.EyeX.Common.PropertyBag;

namespace Tobii.EyeX.Common.FirmwareUpdateContract
{
    /// <summary>
    /// The firmware update state published under signal.firmwareUpdate.firmwareUpdate: where the
    /// update stands, a message about it, and the versions before and after.
    /// </summary>
    public class FirmwareUpdateInformation
    {
        public enum UpdateState
        {
            None,
            Idle,
            Pending,
            Upgrading,
            updating,
            FirmwareUpdateInProgress,
            Updated,
            Success,
            Failed,
            Error
        }

        public UpdateState State { get; set; }

        public string ProcessMessage { get; set; } = string.Empty;

        public string CurrentVersion { get; set; } = string.Empty;

        public string UpgradeVersion { get; set; } = string.Empty;

        public IPropertyBag ToPropertyBag()
        {
            return new PropertyBagBuilder
            {
                { nameof(State), State },
                { nameof(ProcessMessage), ProcessMessage ?? string.Empty },
                { nameof(CurrentVersion), CurrentVersion ?? string.Empty },
                { nameof(UpgradeVersion), UpgradeVersion ?? string.Empty }
            }.Build();
        }
    }
}
