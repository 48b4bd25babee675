/*
 * Adds start and stop control to the device contract for internal use.
 */
using System;
using Tobii.Tech.NETCommon.TrackingDevice.API;

namespace Tobii.Tech.NETCommon.TrackingDevice
{
    internal interface IInternalDevice : IDevice, IDisposable
    {
        bool Start();
        void Stop();
    }
}
