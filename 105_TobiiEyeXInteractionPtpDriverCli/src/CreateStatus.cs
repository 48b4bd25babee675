/*
 * Outcomes a factory reports when checking whether a communicator can be created.
 */
namespace Tobii.EyeX.Interaction.PtpDriverClient
{
    public enum CreateStatus
    {
        DriverNotAvailable,
        Ready,
        AlreadyCreated,
    }
}
