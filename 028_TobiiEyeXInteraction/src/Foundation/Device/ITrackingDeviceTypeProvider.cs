/*
 * A source of the current tracking device type that raises an event carrying the new type whenever
 * it changes.
 */
using System;

namespace Tobii.EyeX.Interaction.Foundation.Device
{
    public interface ITrackingDeviceTypeProvider : IDisposable
    {
        event EventHandler<TrackingDeviceType> DeviceTypeChanged;
        TrackingDeviceType DeviceType { get; }
    }

    public enum TrackingDeviceType
    {
        Lite = 0,
        Gaze = 1,
        HeadMountedDevice = 2
    }
}
