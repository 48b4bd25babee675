/*
 * Contract for a disposable source of device availability changes, with start and stop results and
 * both awaitable and requested refreshes.
 */
using System;
using System.Threading.Tasks;
using Tobii.EyeX.Common.Logging;
using Tobii.StreamEngine.Net;
using StreamEngine = Tobii.StreamEngine.Net;

namespace Tobii.EyeX.EyeTracking.DevicesCommunication
{
    public interface IDeviceEnumerator : IDisposable
    {
        event EventHandler<DeviceChangeEventArgs> DeviceAvailabilityChanged;
        bool Start();
        bool Stop();
        Task Refresh();
        void RequestRefresh();
    }
}
