/*
 * Contract for a module that applies a tracking device state given as an object sequence.
 */
using System;
using System.Collections.Generic;

namespace Tobii.EyeTracking.Integration.Framework
{
    public interface ITrackingDeviceStateTestModule : IDisposable
    {
        void SetDeviceState(IEnumerable<object> trackingDeviceState);

        string TestModuleId { get; }
    }
}
