using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.Processes;

namespace Tobii.Service
{
    /// <summary>
    /// The system configuration file of the session's user (in the user's local application data).
    /// </summary>
    internal sealed class UserFolderHelper : IUserFolderHelper
    {
        public bool GetSystemConfigurationPath(uint sessionId, out string systemConfigurationPath)
        {
            return ProcessUserHelper.GetSystemConfigurationPath(out systemConfigurationPath, sessionId: sessionId, logger: m => this.LogInfo(m));
        }
    }
}
