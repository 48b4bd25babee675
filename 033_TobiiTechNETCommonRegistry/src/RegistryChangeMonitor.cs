using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace Tobii.Tech.NETCommon.Registry
{
    /// <summary>
    /// Watches one key, and the keys below it, on a background thread with RegNotifyChangeKeyValue.
    /// Changed is raised on that thread for every change the filter covers; a handler that sets Stop
    /// ends the monitoring. Failures, such as a missing key, end it too and are reported through
    /// Error.
    /// </summary>
    public class RegistryChangeMonitor : IRegistryMonitor
    {
        /// <summary>
        /// What counts as a change. SUBKEY is NAME: a subkey was added or deleted.
        /// </summary>
        [Flags]
        public enum REG_NOTIFY_CHANGE : uint
        {
            NAME = 0x1,
            SUBKEY = NAME,
            ATTRIBUTES = 0x2,
            LAST_SET = 0x4,
            SECURITY = 0x8
        }

        [DllImport("advapi32.dll")]
        private static extern int RegNotifyChangeKeyValue(SafeRegistryHandle key, bool watchSubtree, REG_NOTIFY_CHANGE notifyFilter, SafeWaitHandle changeEvent, bool asynchronous);

        private readonly Func<RegistryKey> _openKey;
        private readonly REG_NOTIFY_CHANGE _filter;
        private readonly object _lock = new object();
        private Thread _thread;
        private ManualResetEvent _stopEvent;

        /// <summary>
        /// registryPath starts with the hive name (HKEY_LOCAL_MACHINE\... or HKLM\...) and is opened
        /// in the 32-bit view.
        /// </summary>
        public RegistryChangeMonitor(string registryPath, REG_NOTIFY_CHANGE filter)
            : this(() => RegistryHive32Helper.OpenSubKey(registryPath), filter)
        {
        }

        public RegistryChangeMonitor(RegistryHive hive, string path, RegistryView view, REG_NOTIFY_CHANGE filter)
            : this(() => RegistryHive32Helper.OpenSubKey(hive, view, path), filter)
        {
        }

        private RegistryChangeMonitor(Func<RegistryKey> openKey, REG_NOTIFY_CHANGE filter)
        {
            _openKey = openKey;
            _filter = filter;
        }

        public event RegistryChangeHandler Changed;

        public event RegistryChangeHandler Error;

        public bool Monitoring
        {
            get
            {
                lock (_lock)
                {
                    return _thread != null;
                }
            }
        }

        public void Start()
        {
            lock (_lock)
            {
                if (_thread != null)
                {
                    return;
                }

                _stopEvent = new ManualResetEvent(false);
                _thread = new Thread(MonitorThread) { IsBackground = true, Name = nameof(RegistryChangeMonitor) };
                _thread.Start(_stopEvent);
            }
        }

        /// <summary>
        /// Waits for the monitoring thread to end, unless called from a handler on that thread.
        /// </summary>
        public void Stop()
        {
            Thread thread;
            lock (_lock)
            {
                thread = _thread;
                if (thread == null)
                {
                    return;
                }

                _stopEvent.Set();
                _thread = null;
            }

            if (thread != Thread.CurrentThread)
            {
                thread.Join();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private void MonitorThread(object state)
        {
            var stopEvent = (ManualResetEvent)state;
            try
            {
                using (var key = _openKey())
                using (var changedEvent = new AutoResetEvent(false))
                {
                    if (key == null)
                    {
                        throw new InvalidOperationException("The registry key to monitor does not exist.");
                    }

                    var waitHandles = new WaitHandle[] { changedEvent, stopEvent };
                    while (true)
                    {
                        // The notification is one-shot, so it is requested again before every wait.
                        var result = RegNotifyChangeKeyValue(key.Handle, true, _filter, changedEvent.SafeWaitHandle, true);
                        if (result != 0)
                        {
                            throw new Win32Exception(result);
                        }

                        if (WaitHandle.WaitAny(waitHandles) != 0)
                        {
                            return;
                        }

                        var args = new RegistryChangeEventArgs(this);
                        Changed?.Invoke(this, args);
                        if (args.Stop)
                        {
                            return;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Error?.Invoke(this, new RegistryChangeEventArgs(this) { Exception = e });
            }
            finally
            {
                lock (_lock)
                {
                    if (_stopEvent == stopEvent)
                    {
                        _thread = null;
                    }
                }

                stopEvent.Dispose();
            }
        }
    }
}
