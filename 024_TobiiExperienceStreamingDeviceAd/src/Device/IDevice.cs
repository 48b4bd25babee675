using System;
using Tobii.Experience.Streaming.DeviceAdapter.Capability;
using Tobii.Experience.Streaming.DeviceAdapter.DisplaySetup;
using Tobii.Experience.Streaming.Domain.CommandInterfaces.CameraSelection;
using Tobii.Experience.Streaming.Domain.CommandInterfaces.FaceIdEnrollment;
using Tobii.Experience.Streaming.Domain.CommandInterfaces.PauseResumeDevice;
using Tobii.Experience.Streaming.Domain.Streams;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.DisplayArea;
using Tobii.Experience.Streaming.Domain.Streams.Device.DisplayId;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.Experience.Streaming.DeviceAdapter.Device
{
    /// <summary>
    /// An opened eye tracker: what it can do and how it is set up (its address is given as a
    /// discovered device's).
    /// </summary>
    public interface IDevice
    {
        IDeviceCapabilities Capabilities { get; }
        ResultCode GetDeviceInfo(out DeviceInfo deviceInfo);
        ResultCode GetDisplayArea(out DisplayArea displayArea);
        ResultCode GetDisplayId(out DisplayId displayId);
        ResultCode GetMountingGeometry(out EyetrackerMountingGeometry geometry);
    }

    /// <summary>
    /// A device as found by discovery: where it is, what kind of integration it is and when it
    /// was found.
    /// </summary>
    public interface IDiscoveredDevice
    {
        Uri Uri { get; }
        string IntegrationType { get; }
        MonotonicTimestamp Timestamp { get; }
    }

    /// <summary>
    /// The device the adapter runs: configurable, with its streams and command handlers, started
    /// when it becomes the selected device and stopped when it is replaced.
    /// </summary>
    public interface IInternalDevice : IConfigurableDevice, IDeviceStreams, ICommandInterfaces, IDisposable
    {
        void Start();
        void Stop();
    }

    /// <summary>
    /// Receives the stream library's log messages.
    /// </summary>
    public delegate void LogFunction(SEC_LogLevel level, string text);

    /// <summary>
    /// Opens devices of the stream library and lists the connected ones.
    /// </summary>
    public interface IStreamEngineWrapperFactory : IDisposable
    {
        ResultCode EnumerateLocalDeviceUrls(out System.Collections.Generic.List<string> deviceUrls);
        ResultCode CreateDevice(string url, SEC_FieldOfUse fieldOfUse, string[] licenseKeys,
            System.Collections.Generic.List<SEC_LicenseValidationResult> licenseResults, out IStreamEngineWrapper wrapper);
    }
}
