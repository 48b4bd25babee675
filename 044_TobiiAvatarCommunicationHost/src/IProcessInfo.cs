/*
 * Handle to one launched renderer process: liveness check, bounded wait and kill.
 */
using System;

namespace Tobii.AvatarCommunication.Host
{
    public interface IProcessInfo
    {
        bool IsRunning { get; }
        void WaitForExit(TimeSpan unityStopTimeout);
        void ForceExit();
    }
}
