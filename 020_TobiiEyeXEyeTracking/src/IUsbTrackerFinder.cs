/*
 * Declares a disposable watcher exposing TrackerConnected alongside TrackerFound and
 * TrackerRemoved events, controlled through Start, Stop and RefreshState.
 */
using System;

namespace Tobii.EyeX.EyeTracking
{
    public interface IUsbTrackerFinder : IDisposable
    {
        event EventHandler TrackerFound;
        event EventHandler TrackerRemoved;

        bool TrackerConnected { get; }

        void Start();
        void Stop();
        void RefreshState();
    }
}
