using System;
using Briteza.EyeTracking.Core.EyeTracker.DeviceInformation;

namespace Briteza.EyeTracking.Core.EyeTracker.StreamEngine
{
    /// <summary>
    /// An eye tracker reached through the stream engine: the native device while one is connected.
    /// </summary>
    public interface IStreamEngineEyeTracker
    {
        /// <summary>Raised when the tracker connects or disconnects.</summary>
        event EventHandler<ConnectionChangedEventArgs> ConnectionChanged;

        /// <summary>The connected device, or null while no tracker is connected.</summary>
        Tobii.StreamEngine.Net.IEyeTracker NativeEyeTracker { get; }

        /// <summary>The connected device's information, or null while no tracker is connected.</summary>
        IEyeTrackerDeviceInformation DeviceInformation { get; }
    }
}
