/*
 * Reads and controls monitor brightness through the WMI classes WmiMonitorBrightness and
 * WmiMonitorBrightnessMethods in the root\WMI namespace. Each public static method creates a
 * short-lived instance that runs a query and may pick one monitor by instance name. It then reads
 * a property or invokes a named WMI method, and disposes the instance before returning. Results
 * come back as WmiResult values, and any exception is caught and reported as FailedDueToException
 * instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace Tobii.EyeX.Interaction.Modules.Presence
{
    /// <summary>
    /// Represents the Windows Management Instrumentation object for the WmiMonitorBrightness class.
    /// </summary>
    public sealed class WmiBrightness : IDisposable
    {
        /// <summary>
        /// Success is 0, so a WmiResult built with no arguments reports no failure.
        /// </summary>
        public enum Error
        {
            Success = 0,
            FailedDueToException = 1,
            FailedManagementObjectNotFound = 2
        }

        /// <summary>
        /// Searcher and collection are filled by the constructor; the monitor object is set only
        /// when SelectMonitor finds a match.
        /// </summary>
        private ManagementObjectSearcher _searcher;
        private ManagementObjectCollection _collection;
        private ManagementObject _monitorObject;
        private string _monitorInstanceId;

        /// <summary>
        /// Enumerates the instance names of the monitors that support brightness control.
        /// </summary>
        /// <returns>The instance names of the supporting monitors</returns>
        public static WmiResult<List<string>> EnumerateBrightnessMonitors()
        {
            var instanceNames = new List<string>();
            try
            {
                // The instance is used only to run the brightness query; its collection is walked
                // directly and each item is disposed after use.
                using (var test = new WmiBrightness(QueryWmiMonitorBrightness))
                {
                    foreach (ManagementObject item in test._collection)
                    using (item)
                    {
                        string instance;

                        // Items whose InstanceName value is not a string are skipped.
                        if ((instance = FindProperty(item, p => "InstanceName".Equals(p.Name)).Value as string) == null) continue;
                        // Drops a trailing "_0", so "DISPLAY\ABC\1_0" is returned as
                        // "DISPLAY\ABC\1"; SelectMonitor matches by prefix, so the shortened name
                        // still finds the monitor.
                        if (instance.EndsWith("_0"))
                        {
                            instance = instance.Substring(0, instance.Length - 2);
                        }

                        instanceNames.Add(instance);
                    }
                }

                return new WmiResult<List<string>>(Error.Success, instanceNames);
            }
            catch (Exception e)
            {
                return new WmiResult<List<string>>(e);
            }
        }

        /// <summary>
        /// Gets the current brightness for the selected monitor.
        /// </summary>
        /// <param name="monitorInstanceId">The unique instance eg. DISPLAY\AUO263C\4&1B000CB2&0&UID0_0</param>
        /// <returns>The current brightness</returns>
        public static WmiResult<byte> GetCurrentBrightness(string monitorInstanceId)
        {
            try
            {
                using (var test = new WmiBrightness(QueryWmiMonitorBrightness))
                {
                    // No monitor whose instance name starts with the given id gives
                    // FailedManagementObjectNotFound rather than an exception.
                    if (!test.SelectMonitor(monitorInstanceId))
                    {
                        return new WmiResult<byte>(Error.FailedManagementObjectNotFound);
                    }

                    var value = FindProperty(test._monitorObject, p => p.Name.Equals("CurrentBrightness"));

                    return value == null
                        ? new WmiResult<byte>(Error.FailedManagementObjectNotFound)
                        : new WmiResult<byte>(Error.Success, (byte) value.Value);
                }
            }
            catch (Exception e)
            {
                return new WmiResult<byte>(e);
            }
        }

        /// <summary>
        /// Sets the brightness of the selected monitor.
        /// </summary>
        /// <param name="monitorInstanceId">The unique instance eg. DISPLAY\AUO263C\4&1B000CB2&0&UID0_0</param>
        /// <param name="delay">The time it should take to change brightness in milliseconds.</param>
        /// <param name="targetBrightness">The target brightness.</param>
        /// <returns>Status</returns>
        public static WmiResult<object> SetBrightness(string monitorInstanceId, uint delay, byte targetBrightness)
        {
            // The order of the arguments, delay first and then brightness, is the order in which
            // they are passed to the WMI method.
            return WmiBrightnessMethodsSet(monitorInstanceId, "WmiSetBrightness", delay, targetBrightness);
        }

        /// <summary>
        /// Set ALS brightness level.
        /// </summary>
        /// <param name="monitorInstanceId">The unique instance eg. DISPLAY\AUO263C\4&1B000CB2&0&UID0_0</param>
        /// <param name="brightness">The brightness in percentage.</param>
        /// <returns>Status</returns>
        public static WmiResult<object> SetAmbientLightSensorBrightness(string monitorInstanceId, byte brightness)
        {
            return WmiBrightnessMethodsSet(monitorInstanceId, "WmiSetALSBrightness", brightness);
        }

        /// <summary>
        /// Set ALS brightness state.
        /// </summary>
        /// <param name="monitorInstanceId">The unique instance eg. DISPLAY\AUO263C\4&1B000CB2&0&UID0_0</param>
        /// <param name="value">The value to set.</param>
        /// <returns>Status</returns>
        public static WmiResult<object> SetAmbientLightSensorBrightnessState(string monitorInstanceId, bool value)
        {
            return WmiBrightnessMethodsSet(monitorInstanceId, "WmiSetALSBrightnessState", value);
        }

        /// <summary>
        /// Reverts the brightness back to policy control.
        /// </summary>
        /// <param name="monitorInstanceId">The unique instance eg. DISPLAY\AUO263C\4&1B000CB2&0&UID0_0</param>
        /// <returns>Status</returns>
        public static WmiResult<object> RevertToPolicyBrightness(string monitorInstanceId)
        {
            return WmiBrightnessMethodsSet(monitorInstanceId, "WmiRevertToPolicyBrightness");
        }

        /// <summary>
        /// The query runs here, so a WMI failure is thrown from the constructor and is caught by
        /// each caller's try block.
        /// </summary>
        private WmiBrightness(SelectQuery query)
        {
            _searcher = new ManagementObjectSearcher(new ManagementScope("root\\WMI"), query);
            _collection = _searcher.Get();
        }

        /// <summary>
        /// Selects the first object whose InstanceName starts with the id, so an id without the
        /// "_0" suffix still matches. Objects that do not match are disposed as they are passed
        /// over, and the chosen one is kept for Invoke or property reads.
        /// </summary>
        private bool SelectMonitor(string monitorInstanceId)
        {
            _monitorInstanceId = monitorInstanceId;
            foreach (ManagementObject i in _collection)
            {
                if (FindProperty(i, p => p.Value != null && p.Name == "InstanceName" && p.Value.ToString().StartsWith(monitorInstanceId)) == null)
                {
                    i.Dispose();
                    continue;
                }
                _monitorObject = i;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Releases the searcher, the selected object and every object in the collection; each
        /// field is set to null so a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            _searcher?.Dispose();
            _searcher = null;

            _monitorObject?.Dispose();
            _monitorObject = null;

            if (_collection != null)
            {
                foreach (var obj in _collection)
                {
                    obj?.Dispose();
                }

                _collection?.Dispose();
                _collection = null;
            }
        }

        /// <summary>
        /// Shared path for every setter: it queries WmiMonitorBrightnessMethods, selects the
        /// monitor, invokes the named method with the arguments in order, and wraps the output.
        /// Failures come back as a result, never as an exception.
        /// </summary>
        private static WmiResult<object> WmiBrightnessMethodsSet(string monitorInstanceId, string function, params object[] args)
        {
            try
            {
                using (var test = new WmiBrightness(QueryWmiMonitorBrightnessMethods))
                {
                    if (!test.SelectMonitor(monitorInstanceId))
                    {
                        return new WmiResult<object>(Error.FailedManagementObjectNotFound);
                    }

                    var output = test.Invoke(function, args);
                    return new WmiResult<object>(Error.Success, output);
                }
            }
            catch (Exception e)
            {
                return new WmiResult<object>(e);
            }
        }

        private bool HasMonitor => _monitorObject != null;

        /// <summary>
        /// The methods class is queried by class name, while the brightness class uses a full
        /// SELECT statement; both run against root\WMI.
        /// </summary>
        private static SelectQuery QueryWmiMonitorBrightnessMethods => new SelectQuery("WmiMonitorBrightnessMethods");

        private static SelectQuery QueryWmiMonitorBrightness => new SelectQuery("SELECT * FROM WmiMonitorBrightness");

        /// <summary>
        /// Requires a successful SelectMonitor first, otherwise it throws.
        /// </summary>
        private object Invoke(string function, params object[] args)
        {
            if (_monitorObject == null)
            {
                throw new Exception("Attempted to invoke function without selecting a management object");
            }

            return _monitorObject?.InvokeMethod(function, args);
        }

        /// <summary>
        /// Linear scan that returns the first property the predicate accepts, or null if none does.
        /// </summary>
        private static PropertyData FindProperty(ManagementObject obj, Predicate<PropertyData> predicate)
        {
            foreach (PropertyData p in obj.Properties)
            {
                if (predicate.Invoke(p))
                {
                    return p;
                }
            }

            return null;
        }

        /// <summary>
        /// Holds either a value with its error code or a caught exception; HasFailure is true for
        /// any code other than Success.
        /// </summary>
        public sealed class WmiResult<T>
        {
            public WmiResult(Error error = Error.Success, T result = default(T))
            {
                Result = result;
                Error = error;
            }

            /// <summary>
            /// Result stays at the default of T here, so callers must check HasFailure before using
            /// it.
            /// </summary>
            public WmiResult(Exception e)
            {
                Error = Error.FailedDueToException;
                Exception = e;
            }

            /// <summary>
            /// The error (if any).
            /// </summary>
            public Error Error { get; }

            public bool HasFailure => Error != Error.Success;

            /// <summary>
            /// The exception caused by the error when <see cref="Error"/> equals <c>Error.FailedDueToException</c> otherwise <b>null</b>
            /// </summary>
            public Exception Exception { get; }

            public T Result { get; }
        }
    }
}
