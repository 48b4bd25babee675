/*
 * Contracts for the eye-tracking layer: an enumerator reports descriptor lists, a selector reduces
 * them to a single device Uri under the same Start/Stop/Refresh lifecycle, and a presence device
 * exposes Task-based connect and tracking calls that report an ErrorCode.
 */
using System;
using System.Threading.Tasks;
using Tobii.Gaze.Core;
using Tobii.Gaze.Core.Internal;

namespace Tobii.EyeX.EyeTracking
{
    public interface IDeviceEnumerator : IDisposable
    {
        event EventHandler<DeviceDescriptorsEventArgs> DeviceInfosChanged;
        void Start();
        void Stop();
        void Refresh();
    }

    public interface IDeviceSelector : IDisposable
    {
        event EventHandler<DeviceEventArgs> DeviceUriAvailable;
        void Start();
        void Stop();
        void Refresh();
    }

    public interface IPresenceDevice : IDisposable
    {
        IExtendedEyeTracker Device { get; }
        Task<ErrorCode> Connect();
        Task<ErrorCode> StartTracking();
        Task<ErrorCode> StopTracking();
    }
}
