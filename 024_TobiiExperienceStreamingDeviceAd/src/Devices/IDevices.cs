using System;
using System.Collections.Generic;
using Tobii.Experience.Streaming.DeviceAdapter.Device;

namespace Tobii.Experience.Streaming.DeviceAdapter.Devices
{
    /// <summary>
    /// The device in use; Changed is raised with the new one when it is replaced.
    /// </summary>
    public interface IDevices : IDisposable
    {
        event EventHandler<IInternalDevice> Changed;
        IInternalDevice Device { get; }
    }

    /// <summary>
    /// The connected devices, checked periodically; Changed is raised when the list changes.
    /// </summary>
    public interface IDeviceDiscovery : IDisposable
    {
        event EventHandler Changed;
        List<DiscoveredDevice> Devices { get; }
    }

    /// <summary>
    /// Which discovered device to use (null for none); Changed is raised with the new choice.
    /// </summary>
    public interface IDeviceSelection : IDisposable
    {
        event EventHandler<Uri> Changed;
        Uri Device { get; }
    }

    /// <summary>
    /// Makes a device selection over the discovered devices, in place of the default one.
    /// </summary>
    public interface IDeviceSelectionFactory
    {
        IDeviceSelection Create(IDeviceDiscovery deviceDiscovery);
    }

    /// <summary>
    /// Raised with the device's address when its connection fails.
    /// </summary>
    public interface IDeviceConnectionFailed
    {
        event EventHandler<Uri> Failed;
    }
}
