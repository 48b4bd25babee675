/*
 * Resolves a session's system configuration path and reports success as a bool.
 */
namespace Tobii.Service
{
    internal interface IUserFolderHelper
    {
        bool GetSystemConfigurationPath(uint sessionId, out string systemConfigurationPath);
    }
}
