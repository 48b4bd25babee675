/*
 * Exposes the current error state as a ResultCode, together with an event that carries the new
 * code when that state changes.
 */
using System;
using Tobii.Experience.Streaming.DeviceAdapter;

namespace Tobii.Tech.NETCommon.TrackingDevice.API
{

    public interface IErrorState
    {
        event EventHandler<ResultCode> ErrorStateChanged;
        ResultCode ErrorState { get; }
    }
}
