/*
 * Static helpers that read and change display brightness through WMI in the root\WMI namespace.
 * Each public call builds a short-lived instance whose constructor runs a query:
 * WmiMonitorBrightness for reading, or WmiMonitorBrightnessMethods for invoking methods. Connect
 * then picks the object whose InstanceName starts with the given monitor id, and the call reads a
 * property or invokes a method on it before the instance is disposed. Failures come back inside a
 * WmiResult carrying an Error code rather than as thrown exceptions.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace Tobii.JalmeTro.Interaction.Modules.Presence
{
    public sealed class WmiBrightness : IDisposable
    {
        #region Instance

        ManagementObjectSearcher _searcher;
        ManagementObjectCollection _collection;
        string _instanceId;

        /// <summary>
        /// The query runs immediately. The constructor is private, so instances exist only inside
        /// the static helpers.
        /// </summary>
        WmiBrightness(SelectQuery query)
        {
            _searcher = new ManagementObjectSearcher(new ManagementScope(@"root\WMI"), query);
            _collection = _searcher.Get();
        }

        /// <summary>
        /// This uses a prefix match, and the first matching object wins. An id trimmed by
        /// EnumerateBrightnessMonitors, such as "MON1", still finds "MON1_0".
        /// </summary>
        bool Connect(string instanceId)
        {
            _instanceId = instanceId;

            foreach (ManagementObject manObj in _collection)
            {
                // The null check on Value comes before ToString, so objects with no instance name
                // are skipped.
                var instance = FindProperty(manObj, p => p.Value != null && p.Name == "InstanceName" && p.Value.ToString().StartsWith(instanceId));
                if (instance != null)
                {
                    _managementObject = manObj;
                    return true;
                }
            }
            return false;
        }

        public static WmiResult<List<string>> EnumerateBrightnessMonitors()
        {
            var results = new List<string>();

            try
            {
                using (var wmi = new WmiBrightness(QueryBrightness))
                {
                    foreach (ManagementObject manObj in wmi._collection)
                    {
                        // The as cast turns a non-string value into null, which is skipped below.
                        var id = FindProperty(manObj, p => "InstanceName".Equals(p.Name)).Value as string;
                        if (null != id)
                        {
                            // For example, "MON1_0" is reported as "MON1"; any other suffix is
                            // kept as it is.
                            if (id.EndsWith("_0"))
                                id = id.Substring(0, id.Length - 2);

                            results.Add(id);
                        }
                    }
                }

                // Success is returned even when no monitor was found; the list is then empty.
                return new WmiResult<List<string>>(Error.Success, results);
            }
            catch (Exception e)
            {
                // Any exception, including one from the query itself, becomes
                // FailedDueToException, with Result left null.
                return new WmiResult<List<string>>(e);
            }
        }

        public static WmiResult<byte> GetCurrentBrightness(string monitorInstanceId)
        {
            try
            {
                using (var wmi = new WmiBrightness(QueryBrightness))
                {
                    var ok = wmi.Connect(monitorInstanceId);
                    if (!ok) return new WmiResult<byte>(Error.FailedManagementObjectNotFound, 0);

                    var brightness = FindProperty(wmi._managementObject, p => p.Name.Equals("CurrentBrightness"));
                    if (brightness == null) return new WmiResult<byte>(Error.FailedManagementObjectNotFound, 0);

                    // The unboxing cast needs the property to hold a boxed byte. Any other type
                    // throws InvalidCastException, which the catch turns into
                    // FailedDueToException.
                    return new WmiResult<byte>(Error.Success, (byte)brightness.Value);
                }
            }
            catch (Exception e)
            {
                return new WmiResult<byte>(e);
            }
        }

        /// <summary>
        /// Sets the brightness of the target display.
        /// </summary>
        /// <param name="monitorInstanceId">Target display</param>
        /// <param name="delay"></param>
        /// <param name="targetBrightness"></param>
        public static WmiResult<object> SetBrightness(string monitorInstanceId, uint delay, byte targetBrightness)
        {
            // The arguments are passed by position to the WMI method, so delay must stay before
            // targetBrightness.
            return InvokeBrightnessMethod(monitorInstanceId, "WmiSetBrightness", delay, targetBrightness);
        }

        public static WmiResult<object> SetAmbientLightSensorBrightness(string monitorInstanceId, byte brightness)
        {
            return InvokeBrightnessMethod(monitorInstanceId, "WmiSetALSBrightness", brightness);
        }

        /// <summary>
        /// Turns ambient light sensor on / off
        /// </summary>
        public static WmiResult<object> SetAmbientLightSensorBrightnessState(string monitorInstanceId, bool value)
        {
            return InvokeBrightnessMethod(monitorInstanceId, "WmiSetALSBrightnessState", value);
        }

        public static WmiResult<object> RevertToPolicyBrightness(string monitorInstanceId)
        {
            return InvokeBrightnessMethod(monitorInstanceId, "WmiRevertToPolicyBrightness");
        }

        /// <summary>
        /// Disposes each object in the collection, including the one Connect selected, so the
        /// instance is unusable afterwards. The fields are nulled so a second call skips them.
        /// </summary>
        public void Dispose()
        {
            _searcher?.Dispose();
            _searcher = null;

            if (_collection != null)
            {
                foreach (ManagementBaseObject manObj in _collection)
                {
                    manObj?.Dispose();
                }

                _collection.Dispose();
                _collection = null;
            }
        }

        /// <summary>
        /// This is the common path for all four method-invoking helpers. Any exception from the
        /// query, the lookup or the invocation is caught and returned as FailedDueToException.
        /// </summary>
        static WmiResult<object> InvokeBrightnessMethod(string monitorInstanceId, string function, params object[] args)
        {
            try
            {
                using (var wmi = new WmiBrightness(QueryBrightnessMethods))
                {
                    if (!wmi.Connect(monitorInstanceId))
                        return new WmiResult<object>(Error.FailedManagementObjectNotFound, null);

                    // Success here means only that the invocation did not throw; the object the
                    // method returns is passed back without being checked.
                    var result = wmi.Invoke(function, args);
                    return new WmiResult<object>(Error.Success, result);
                }
            }
            catch (Exception e)
            {
                return new WmiResult<object>(e);
            }
        }

        #endregion

        #region Monitor Instance

        ManagementObject _managementObject;

        #endregion

        #region Properties

        bool HasMonitor => _managementObject != null;
        
        /// <summary>
        /// A new query object is built on every access; this one names only the class, while the
        /// brightness query is a full WQL statement.
        /// </summary>
        static SelectQuery QueryBrightnessMethods => new SelectQuery("WmiMonitorBrightnessMethods");

        static SelectQuery QueryBrightness => new SelectQuery("SELECT * FROM WmiMonitorBrightness");

        #endregion

        #region Functions

        /// <summary>
        /// Guards against invoking before Connect has selected an object. In this class, Invoke is
        /// called only after Connect returns true.
        /// </summary>
        object Invoke(string function, params object[] args)
        {
            if (_managementObject == null)
            {
                throw new System.Exception("Attempted to invoke function without selecting a management object");
            }

            return _managementObject.InvokeMethod(function, args);
        }

        /// <summary>
        /// Returns the first property that matches, or null when none does.
        /// </summary>
        static PropertyData FindProperty(ManagementObject obj, Predicate<PropertyData> predicate)
        {
            foreach (PropertyData prop in obj.Properties)
            {
                if (predicate(prop))
                    return prop;
            }
            return null;
        }

        #endregion

        #region Results

        /// <summary>
        /// HasFailure is true for every code except Success. The exception constructor leaves
        /// Result at its default value.
        /// </summary>
        public sealed class WmiResult<T>
        {
            /// <summary>
            /// Calling this with no arguments gives Success with a default Result.
            /// </summary>
            public WmiResult(WmiBrightness.Error error = WmiBrightness.Error.Success, T result = default(T))
            {
                Error = error;
                Result = result;
            }

            public WmiResult(Exception e)
            {
                Error = WmiBrightness.Error.FailedDueToException;
                Exception = e;
            }

            public WmiBrightness.Error Error { get; }

            public bool HasFailure => Error != WmiBrightness.Error.Success;

            public Exception Exception { get; }

            public T Result { get; }
        }

        public enum Error
        {
            Success = 0,
            FailedDueToException = 1,
            FailedManagementObjectNotFound = 2
        }

        #endregion
    }
}
