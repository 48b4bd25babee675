using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Frontend.Domain.Messages
{
    /// <summary>
    /// Asks the host to plan and apply the bundle with the given launch action.
    /// </summary>
    public class BurnStartMessage
    {
        public BurnStartMessage(LaunchAction action)
        {
            Action = action;
        }

        public LaunchAction Action { get; }
    }
}
