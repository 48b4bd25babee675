/*
 * Contract for a module that reports calibration state as a string from given arguments.
 */
using System;
using System.Collections.Generic;

namespace Tobii.EyeTracking.Integration.Framework
{
    public interface ICalibrationStateTestModule : IDisposable
    {
        string GetCalibrationState(IEnumerable<object> stateArgs);

        string TestModuleId { get; }
    }
}
