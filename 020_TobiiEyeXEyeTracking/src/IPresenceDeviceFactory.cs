using System;
using Tobii.EyeX.EyeTracking.DevicesCommunication;

namespace Tobii.EyeX.EyeTracking
{
    /// <summary>
    /// Creates a presence device for a device URI, optionally over a given stream engine factory.
    /// </summary>
    public interface IPresenceDeviceFactory
    {
        IPresenceDevice Create(Uri uri);

        IPresenceDevice Create(Uri uri, IStreamEngineEyeTrackerFactory streamEngineEyeTrackerFactory);
    }
}
