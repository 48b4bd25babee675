/*
 * Internal holder that exposes a device and raises events on change and on disposal.
 */
using System;

namespace Tobii.Tech.NETCommon.TrackingDevice.API
{
    internal interface IDeviceHandler: IDisposable
    {
        event EventHandler Changed;
        event EventHandler Disposing;

        IDevice Device { get; }
    }
}
