using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tobii.Experience.Streaming.Domain.CommandInterfaces.CameraSelection;

namespace Tobii.Configuration.MonitorMapping.CameraSelection
{
    /// <summary>
    /// Lists the cameras the eye tracker can use and selects one.
    /// </summary>
    public interface ICameraSelectionManager
    {
        event EventHandler<List<ICamera>> AvailableCamerasUpdated;

        List<ICamera> Cameras { get; }

        bool SetSelection(ICamera camera);

        Task Start();

        void Stop();
    }
}
