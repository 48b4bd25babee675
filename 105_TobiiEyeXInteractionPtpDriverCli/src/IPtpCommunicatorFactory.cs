/*
 * Checks whether a driver session can be created, then creates one.
 */
namespace Tobii.EyeX.Interaction.PtpDriverClient
{
    public interface IPtpCommunicatorFactory
    {
        CreateStatus VerifyCanCreate();
        IPtpCommunicator Create();
    }
}
