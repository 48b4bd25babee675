using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Frontend.Domain.Messages
{
    /// <summary>
    /// The end of the engine's run: the result, the HRESULT status, the restart it needs and an
    /// error text for failures.
    /// </summary>
    public class BurnDoneMessage
    {
        public BurnDoneMessage(Result result, int status, ApplyRestart restart, string errorMessage)
        {
            Result = result;
            Status = status;
            Restart = restart;
            ErrorMessage = errorMessage;
        }

        public Result Result { get; }

        public int Status { get; }

        public ApplyRestart Restart { get; }

        public string ErrorMessage { get; }
    }
}
