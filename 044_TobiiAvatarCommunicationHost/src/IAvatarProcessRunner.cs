/*
 * Contract that AvatarHost uses to launch, detect, kill and pre-read the renderer process by its
 * file path.
 */
using System.Threading.Tasks;

namespace Tobii.AvatarCommunication.Host
{
    public interface IAvatarProcessRunner
    {
        Task<IProcessInfo> Start(string fileName);
        void End(string processName);
        bool IsRunning(string processName);
        void Cache(string fileName);
    }
}
