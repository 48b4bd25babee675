/*
 * Declares async checks and launches for the Experience app and the Windows Store, plus one
 * synchronous background start.
 */
using System.Threading.Tasks;

namespace Tobii.Tech.NETCommon.UWP
{
    public interface ISystemLauncher
    {
        Task<bool> IsExperienceAppInstalled();
        Task<bool> OpenTheExperienceApp();
        bool StartExperienceAppSilentBackgroundProcessing();
        Task OpenWindowsStore();
    }
}
