/*
 * Wraps the WMI monitor brightness classes in the root\WMI namespace behind static calls that
 * return a result object instead of throwing. Each call builds a short-lived instance in a using
 * block. The private constructor runs the query at once, SelectMonitor picks the first object
 * whose InstanceName starts with the requested identifier, and a property read or Invoke acts on
 * it. Reads query WmiMonitorBrightness, while setters query WmiMonitorBrightnessMethods and call
 * its methods by name.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace Tobii.Experience.Streaming.Actions.DimScreen
{
    public sealed class WmiBrightness : IDisposable
    {
        /// <summary>
        /// Success is the first member and so the default, which is why a WmiResult built without
        /// arguments reports success.
        /// </summary>
        public enum Error
        {
            Success,
            FailedDueToException,
            FailedManagementObjectNotFound
        }

        /// <summary>
        /// Carries either a value or a failure reason; HasFailure is true for any code other than
        /// Success.
        /// </summary>
        public sealed class WmiResult<T>
        {
            public WmiResult(Error error = Error.Success, T result = default)
            {
                Error = error;
                Result = result;
            }

            /// <summary>
            /// Used from catch blocks. Result stays at the default of T, so callers must check
            /// Error or HasFailure before reading it.
            /// </summary>
            public WmiResult(Exception e)
            {
                Error = Error.FailedDueToException;
                Exception = e;
            }

            public Error Error { get; }
            public bool HasFailure => Error != Error.Success;
            public Exception Exception { get; }
            public T Result { get; }
        }

        /// <summary>
        /// Returns the instance identifiers of every monitor WMI reports brightness for, in query
        /// order. Any exception turns the whole call into a failure result with no list. That
        /// includes an object without an InstanceName property, since FindProperty then returns
        /// null before .Value is read.
        /// </summary>
        public static WmiResult<List<string>> EnumerateBrightnessMonitors()
        {
            List<string> instanceIds = new List<string>();
            try
            {
                using (WmiBrightness wmiBrightness = new WmiBrightness(QueryWmiMonitorBrightness))
                {
                    foreach (ManagementObject mgmtObj in wmiBrightness._collection)
                    using (mgmtObj)
                    {
                        string instanceName = FindProperty(mgmtObj, p => InstanceName.Equals(p.Name)).Value as string;

                        if (instanceName != null)
                        {
                            //if WMI monitor instance name ends with "_0" strip the _0 part off so it matches
                            //the deviceInstanceId we get from the output's DisplayDevice.
                            if (instanceName.EndsWith("_0")) instanceName = instanceName.Substring(0, instanceName.Length - 2);

                            instanceIds.Add(instanceName);
                        }
                    }
                }
                return new WmiResult<List<string>>(Error.Success, instanceIds);
            }
            catch (Exception e)
            {
                return new WmiResult<List<string>>(e);
            }
        }

        /// <summary>
        /// Reads CurrentBrightness from the first monitor whose InstanceName starts with
        /// monitorInstanceId. No such monitor or property gives FailedManagementObjectNotFound. The
        /// value is unboxed straight to byte, so any other boxed type throws InvalidCastException,
        /// which the catch reports as FailedDueToException.
        /// </summary>
        public static WmiResult<byte> GetCurrentBrightness(string monitorInstanceId)
        {
            try
            {
                using (WmiBrightness wmiBrightness = new WmiBrightness(QueryWmiMonitorBrightness))
                {
                    if (wmiBrightness.SelectMonitor(monitorInstanceId) == false)
                    {
                        return new WmiResult<byte>(Error.FailedManagementObjectNotFound);
                    }

                    PropertyData brightness = FindProperty(wmiBrightness._monitorObject, p => p.Name.Equals(CurrentBrightness));
                    if (brightness == null) return new WmiResult<byte>(Error.FailedManagementObjectNotFound);
                    return new WmiResult<byte>(Error.Success, (byte)brightness.Value);
                }
            }
            catch (Exception e)
            {
                return new WmiResult<byte>(e);
            }
        }

        /// <summary>
        /// The delay and targetBrightness are forwarded in that order as positional arguments to
        /// the WmiSetBrightness method.
        /// </summary>
        public static WmiResult<object> SetBrightness(string monitorInstanceId, uint delay, byte targetBrightness)
        {
            return WmiBrightnessMethodsSet(monitorInstanceId, WmiSetBrightness, delay, targetBrightness);
        }

        /// <summary>
        /// The ambient light sensor setters and the revert call below differ from SetBrightness
        /// only in the method name and the arguments forwarded.
        /// </summary>
        public static WmiResult<object> SetAmbientLightSensorBrightness(string monitorInstanceId, byte brightness)
        {
            return WmiBrightnessMethodsSet(monitorInstanceId, WmiSetALSBrightness, brightness);
        }

        public static WmiResult<object> SetAmbientLightSensorBrightnessState(string monitorInstanceId, bool value)
        {
            return WmiBrightnessMethodsSet(monitorInstanceId, WmiSetALSBrightnessState, value);
        }

        public static WmiResult<object> RevertToPolicyBrightness(string monitorInstanceId)
        {
            return WmiBrightnessMethodsSet(monitorInstanceId, WmiRevertToPolicyBrightness);
        }

        /// <summary>
        /// Releases the searcher, then the selected monitor object, then each object in the
        /// collection, then the collection itself. Fields are nulled, so a second call finds
        /// nothing and returns at the collection check.
        /// </summary>
        public void Dispose()
        {
            _searcher?.Dispose();
            _searcher = null;

            _monitorObject?.Dispose();
            _monitorObject = null;

            if (_collection == null) return;
            foreach (var obj in _collection)
            {
                obj?.Dispose();
            }

            _collection?.Dispose();
            _collection = null;
        }

        /// <summary>
        /// The query runs immediately, so constructing the wrapper costs one WMI round trip and can
        /// throw; every static caller catches this.
        /// </summary>
        private WmiBrightness(SelectQuery query)
        {
            _searcher = new ManagementObjectSearcher(new ManagementScope(@"root\WMI"), query);
            _collection = _searcher.Get();
        }

        /// <summary>
        /// Matches by prefix, so an identifier with the trailing "_0" stripped still finds its
        /// object; for example identifier X matches instance name X_0. The first match becomes the
        /// selected monitor and lives until Dispose. Objects that do not match are disposed as they
        /// are skipped.
        /// </summary>
        private bool SelectMonitor(string monitorInstanceId)
        {
            _monitorInstanceId = monitorInstanceId;
            foreach (ManagementObject obj in _collection)
            {
                var instanceNameProperty = FindProperty(obj, p => p.Value != null && p.Name == InstanceName && p.Value.ToString().StartsWith(monitorInstanceId));
                if (instanceNameProperty == null)
                {
                    obj.Dispose();
                    continue;
                }
                _monitorObject = obj;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Shared body for all setters. It queries the methods class, selects the monitor, invokes
        /// the named method and wraps its return value; any exception becomes a
        /// FailedDueToException result.
        /// </summary>
        private static WmiResult<object> WmiBrightnessMethodsSet(string monitorInstanceId, string function, params object[] args)
        {
            try
            {
                using (WmiBrightness wmiBrightness = new WmiBrightness(QueryWmiMonitorBrightnessMethods))
                {
                    if (wmiBrightness.SelectMonitor(monitorInstanceId) == false)
                    {
                        return new WmiResult<object>(Error.FailedManagementObjectNotFound);
                    }

                    object result = wmiBrightness.Invoke(function, args);
                    return new WmiResult<object>(Error.Success, result);
                }
            }
            catch (Exception e)
            {
                return new WmiResult<object>(e);
            }
        }

        private bool HasMonitor => _monitorObject != null;

        /// <summary>
        /// Only the class name is passed, which SelectQuery accepts and turns into a select-all
        /// query for that class.
        /// </summary>
        private static SelectQuery QueryWmiMonitorBrightnessMethods => new SelectQuery(WmiMonitorBrightnessMethods);
        private static SelectQuery QueryWmiMonitorBrightness => new SelectQuery($"SELECT * FROM {WmiMonitorBrightness}");

        /// <summary>
        /// Throws if no monitor has been selected, so SelectMonitor must succeed first. The
        /// arguments are passed positionally, so their order must match the WMI method's
        /// parameters.
        /// </summary>
        private object Invoke(string function, params object[] args)
        {
            if (_monitorObject == null) throw new Exception("Attempted to invoke function without selecting a management object");
            return _monitorObject?.InvokeMethod(function, args);
        }

        /// <summary>
        /// Returns the first property matching the predicate, or null when none does.
        /// </summary>
        private static PropertyData FindProperty(ManagementObject obj, Predicate<PropertyData> predicate)
        {
            foreach (PropertyData property in obj.Properties)
            {
                if (predicate(property))
                {
                    return property;
                }
            }

            return null;
        }
        
        private ManagementObjectSearcher _searcher;
        private ManagementObjectCollection _collection;
        private ManagementObject _monitorObject;
        private string _monitorInstanceId;

        private const string WmiMonitorBrightnessMethods = "WmiMonitorBrightnessMethods";
        private const string WmiSetBrightness = "WmiSetBrightness";
        private const string WmiSetALSBrightness = "WmiSetALSBrightness";
        private const string WmiSetALSBrightnessState = "WmiSetALSBrightnessState";
        private const string WmiMonitorBrightness = "WmiMonitorBrightness";
        private const string WmiRevertToPolicyBrightness = "WmiRevertToPolicyBrightness";
        private const string InstanceName = "InstanceName";
        private const string CurrentBrightness = "CurrentBrightness";
    }
}
