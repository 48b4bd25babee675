/*
 * Describes a tracking device: its state, Uri, device info, stream engine access, mounting
 * geometry, and the streams and capabilities it supports, each split into a public and an internal
 * set. Display id and display area can be read and written, and each write reports success as a
 * bool. Changed carries the new DeviceState, and Pause and Resume also report success as a bool.
 */
using System;
using System.Collections.Generic;
using Tobii.Experience.Streaming.DeviceAdapter;
using Tobii.Experience.Streaming.DeviceAdapter.Capability;
using Tobii.Experience.Streaming.DeviceAdapter.Device;
using Tobii.Experience.Streaming.DeviceAdapter.DisplaySetup;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.DisplayArea;
using Tobii.Experience.Streaming.Domain.Streams.Device.DisplayId;
using DeviceAdapter = Tobii.Experience.Streaming.DeviceAdapter;

namespace Tobii.Tech.NETCommon.TrackingDevice.API
{
    public interface IDevice : IDisposable
    {
        DeviceState State { get; }
        Uri Uri { get; }
        DeviceAdapter.DeviceInfo DeviceInfo { get; }
        IStreamEngineWrapper StreamEngine { get; }
        EyetrackerMountingGeometry MountingGeometry { get; }
        IEnumerable<StreamType> SupportedStreams { get; }
        IEnumerable<StreamType> InternalSupportedStreams { get; }
        IEnumerable<CapabilityType> SupportedCapabilities { get; }
        IEnumerable<CapabilityType> InternalSupportedCapabilities { get; }

        DisplayId GetDisplayId();
        bool SetDisplayId(DisplayId displayId);
        DisplayArea GetDisplayArea();
        bool SetDisplayArea(DisplayArea displayArea);

        event EventHandler<DeviceState> Changed;
        bool Pause();
        bool Resume();
    }
}
