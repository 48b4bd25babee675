/*
 * Contract for reading, recording and refreshing the timestamp of the most recently connected
 * tracker's URI.
 */
namespace Tobii.EyeX.EyeTracking.DevicesCommunication
{
    using System;

    public interface ILastConnectedTrackerManager
    {
        Uri RefreshLastConnectedEyeTrackerTimestamp();

        Uri GetLastConnectedTrackerUri();

        void SetLastConnectedEyeTracker(Uri uri);
    }
}
