using System;
using Microsoft.VisualStudio.Threading;

namespace Tobii.Experience.Streaming.Domain.Windows
{
    /// <summary>
    /// Watches the virtual camera driver's named events and reports when a client starts (true)
    /// or stops (false) using the camera.
    /// </summary>
    public interface IVCamStateWatcher : IDisposable
    {
        event AsyncEventHandler<bool> VCamStateChanged;
        bool Start(string eventName);
        void Stop();
    }
}
