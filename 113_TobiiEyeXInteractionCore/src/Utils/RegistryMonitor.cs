/*
 * Watches a registry key for name and value changes, including its subtree when recursive is set,
 * and raises RegistryUpdated. The constructor opens the subkey and starts a background thread only
 * when the key exists. Otherwise, or on an exception, it logs a warning and the monitor never
 * runs. The thread repeatedly registers an asynchronous change notification on an AutoResetEvent
 * and waits on it. After each change it passes OnRegistryUpdated to the ThrottledInvoker. Dispose
 * cancels the token, wakes and joins the thread, and only then frees the event, the token source
 * and the key.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Core.Utils
{
    public class RegistryMonitor : DisposableBase, IRegistryMonitor
    {
        /// <summary>
        /// Win32 registry functions return ERROR_SUCCESS, which is 0, on success.
        /// </summary>
        private const int ErrorSuccess = 0;
        private readonly ThrottledInvoker _delayedSettingsUpdatedHandler;
        private readonly RegistryKey _registry = Registry.LocalMachine;
        private AutoResetEvent _threadEvent = null;
        private CancellationTokenSource _cancellationTokenSource = null;
        private Thread _registryMonitorThread = null;
        private RegistryKey _registryPath;
        private string _baseKey;
        /// <summary>
        /// Passed to the native call as watchSubtree, so changes under child keys are also
        /// reported.
        /// </summary>
        private readonly bool _recursive;

        public RegistryMonitor(RegistryKey registry, string baseKey, bool recursive, ITimerFactory timerFactory)
        {
            _registry = registry;
            _baseKey = baseKey;
            _recursive = recursive;
            _delayedSettingsUpdatedHandler = new ThrottledInvoker(timerFactory);

            try
            {
                _registryPath = _registry.OpenSubKey(baseKey);
                if (_registryPath != null)
                {
                    StartRegistryMonitor();
                }
                else
                {
                    this.LogWarning($"Could not set up registry monitor for {_registry} {_baseKey}. Registry key does not exist.");
                }
            }
            catch (Exception e)
            {
                this.LogWarning($"Could not set up registry monitor for {_registry} {_baseKey}", e);
            }
        }

        /// <summary>
        /// The values match the Win32 REG_NOTIFY_CHANGE flags. NAME covers subkeys being added or
        /// deleted, and LAST_SET covers value changes.
        /// </summary>
        [Flags]
        private enum REG_NOTIFY_CHANGE : uint
        {
            NAME = 0x1,
            ATTRIBUTES = 0x2,
            LAST_SET = 0x4,
            SECURITY = 8,
        }

        /// <summary>
        /// With asynchronous true the call returns at once and the event is signalled on the next
        /// change. Each call reports one change only, so the loop registers again after every
        /// wake-up.
        /// </summary>
        [DllImport("Advapi32.dll", EntryPoint = "RegNotifyChangeKeyValue")]
        private static extern int RegNotifyChangeKeyValue(
            SafeHandle hKey,
            [MarshalAs(UnmanagedType.Bool)] bool watchSubtree,
            REG_NOTIFY_CHANGE notifyFilter,
            SafeHandle hEvent,
            [MarshalAs(UnmanagedType.Bool)] bool asynchronous);

        public bool IsRunning()
        {
            // False when the key could not be opened, and also after Dispose, because
            // StopRegistryMonitor clears the thread reference.
            return _registryPath != null && _registryMonitorThread != null && _registryMonitorThread.IsAlive;
        }

        public event EventHandler RegistryUpdated;

        private void StartRegistryMonitor()
        {
            _threadEvent = new AutoResetEvent(false);
            _cancellationTokenSource = new CancellationTokenSource();
            var cancelationToken = _cancellationTokenSource.Token;
            _registryMonitorThread =
                new Thread(
                    () =>
                    {
                        while (!cancelationToken.IsCancellationRequested)
                        {
                            var result =
                                RegNotifyChangeKeyValue(
                                    _registryPath.Handle,
                                    _recursive,
                                    REG_NOTIFY_CHANGE.NAME | REG_NOTIFY_CHANGE.LAST_SET,
                                    _threadEvent.SafeWaitHandle,
                                    true);
                            // On an error code the loop logs it and goes straight back to
                            // registering.
                            if (result == ErrorSuccess)
                            {
                                // Wakes either on a registry change or when StopRegistryMonitor
                                // sets the event.
                                _threadEvent.WaitOne();

                                // Tells a wake-up caused by stopping apart from a real change, so
                                // stopping raises no update.
                                if (cancelationToken.IsCancellationRequested)
                                {
                                    break;
                                }

                                _delayedSettingsUpdatedHandler.Trigger(OnRegistryUpdated, 500);
                            }
                            else
                            {
                                this.LogInfo($"Error when monitoring registry. Result: {result}");
                            }
                        }
                    });

            // A background thread does not keep the process alive if Dispose is never called.
            _registryMonitorThread.IsBackground = true;
            _registryMonitorThread.Name = "Registry monitoring thread";
            _registryMonitorThread.Start();
        }

        private void OnRegistryUpdated()
        {
            RegistryUpdated?.Invoke(this, EventArgs.Empty);
        }

        private void StopRegistryMonitor()
        {
            // Cancellation is requested before the event is set, so the woken thread sees it and
            // leaves the loop.
            _cancellationTokenSource?.Cancel();
            _threadEvent?.Set();

            if (_registryMonitorThread != null)
            {
                // Joining before the event and the token source are disposed ensures the thread
                // never touches disposed objects.
                _registryMonitorThread.Join();
                _registryMonitorThread = null;
            }

            if (_cancellationTokenSource != null)
            {
                _cancellationTokenSource.Dispose();
                _cancellationTokenSource = null;
            }

            if (_threadEvent != null)
            {
                _threadEvent.Dispose();
                _threadEvent = null;
            }
        }

        protected override void DisposeManagedResources()
        {
            // The thread is stopped before the key is disposed because the loop passes the key's
            // handle to the native call.
            StopRegistryMonitor();
            _registryPath?.Dispose();

            base.DisposeManagedResources();
        }
    }
}
