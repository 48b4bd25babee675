/*
 * Reports whether a stream is ready, signals when that changes, and allows a re-check.
 */
using System;

namespace Tobii.Tech.NETCommon.TrackingDevice.API
{
    public interface IStreamReadiness
    {
        bool IsReady { get; }
        event EventHandler ReadinessChanged;
        void Refresh();
    }
}
