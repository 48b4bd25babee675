/*
 * Mirrors live subscription counts into the current user's registry while the DiagnosticsEnabled
 * value equals "1". A registry monitor calls OnRegistryUpdated, which starts or stops a one-second
 * loop. Each CheckSubscriptions run writes per-stream counts from the stream manager and
 * per-engine-state subscriptionCount values, then reschedules itself through the throttled
 * invoker. All methods share one registry helper whose Subkey is switched before each read, write
 * or delete, so every path that touches it runs under _lock. Stopping and disposing delete both
 * diagnostics subkeys.
 */
using System;
using Microsoft.Win32;
using Tobii.EyeX.Interaction.Core.EngineStates;
using Tobii.Interaction;
using Tobii.Interaction.Model;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Registry;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Tech.NETCommon.TrackingDevice.API;

namespace Tobii.EyeX.Interaction.Core.Utils
{
    public class DiagnosticsProvider : DisposableBase, IDiagnosticsProvider
    {
        // Static objects
        private static readonly string InteractionDiagnosticsSubKey        = @"SOFTWARE\Tobii\EyeX\Diagnostics\Interaction";
        /// <summary>
        /// Subkey holding one value per engine state property that carries a subscriptionCount.
        /// </summary>
        private static readonly string InteractionEngineDiagnosticsSubKey = @"SOFTWARE\Tobii\EyeX\Diagnostics\InteractionEngine";
        /// <summary>
        /// Delay between successive CheckSubscriptions runs.
        /// </summary>
        private static readonly TimeSpan UpdateInterval                     = TimeSpan.FromMilliseconds(1000);

        // Dependencies
        private readonly IStreamManager                _streamManager;
        private readonly IRegistryMonitor              _registryMonitor;
        private readonly ThrottledInvoker              _throttledInvoker;
        private readonly IRegistryHelper               _registryHelper;
        private readonly IDeviceStreamStateObserver    _deviceStreamStateObserver;
        private readonly IContext                      _context;

        // Member variables
        private          bool                  _running;
        /// <summary>
        /// Serializes the constructor, registry callbacks, the timed loop and disposal, because all
        /// of them change the shared helper's Subkey and _running.
        /// </summary>
        private readonly object                _lock;

        public DiagnosticsProvider(IRegistryHelper registryHelper, IRegistryMonitorFactory registryMonitorFactory, IStreamManager streamManager, ITimerFactory timerFactory, IDeviceStreamStateObserver deviceStreamStateObserver, IContext context)
        {
            _lock                        = new object();

            _registryHelper              = registryHelper;
            // Every Subkey set later resolves under HKEY_CURRENT_USER.
            _registryHelper.SetBaseKey( RegistryHive.CurrentUser, RegistryView.Default );

            _streamManager               = streamManager;

            _throttledInvoker            = new ThrottledInvoker(timerFactory);
            // Watches the key that holds DiagnosticsEnabled, with recursive set to false.
            _registryMonitor             = registryMonitorFactory.CreateRegistryMonitor(Registry.CurrentUser, @"SOFTWARE\Tobii\EyeX", false);

            _registryMonitor.RegistryUpdated += OnRegistryUpdated;
            
            _context = context;
            _deviceStreamStateObserver = deviceStreamStateObserver;

            lock (_lock)
            {
                // If the flag is already set, the loop starts at once without waiting for a
                // registry change.
                if (GetDiagnostics()) { Start(); }
            }
        }

        /// <summary>
        /// Reacts only to transitions. A flag of "1" while already running does nothing, so
        /// repeated notifications neither schedule the loop twice nor delete the subkeys again.
        /// </summary>
        private void OnRegistryUpdated(object sender, EventArgs e)
        {
            lock (_lock)
            {
                var newValue = GetDiagnostics();

                if (newValue && !_running) // Start
                {
                    Start();
                }

                else if (!newValue && _running) // Stop
                {
                    Stop();
                }
            }
        }

        /// <summary>
        /// _running is set before scheduling so that the first CheckSubscriptions run passes its
        /// guard.
        /// </summary>
        private void Start()
        {
            _running = true;
            _throttledInvoker.Trigger(CheckSubscriptions, UpdateInterval);
        }

        /// <summary>
        /// Deletes both diagnostics subkeys so no stale counts remain. Clearing _running makes any
        /// tick that still fires return at its guard.
        /// </summary>
        private void Stop()
        {
            _registryHelper.Subkey = InteractionDiagnosticsSubKey;
            _registryHelper.DeleteSubkey();

            _registryHelper.Subkey = InteractionEngineDiagnosticsSubKey;
            _registryHelper.DeleteSubkey();

            _throttledInvoker.Reset();
            _running = false;
        }

        /// <summary>
        /// Returns true only for the exact string "1"; a missing value, an empty value, "0", "true"
        /// and " 1" all give false. It switches the helper's Subkey, so callers hold _lock.
        /// </summary>
        private bool GetDiagnostics()
        {
            _registryHelper.Subkey = @"SOFTWARE\Tobii\EyeX";
            var diagnosticsEnabled = _registryHelper.ReadKey("DiagnosticsEnabled");

            if (string.IsNullOrEmpty(diagnosticsEnabled))
            {
                return false;   // No diagnostics value in registry, do nothing
            }

            return diagnosticsEnabled == "1";
        }

        /// <summary>
        /// One tick of the loop. The _running guard drops a tick that fires after Stop.
        /// </summary>
        private void CheckSubscriptions()
        {
            lock (_lock)
            {
                if (!_running)
                    return;

                _registryHelper.Subkey = InteractionDiagnosticsSubKey;

                // Update how many clients are actually subscribed
                var streamsSubscribed = _streamManager.StreamsSubscribed();
                foreach (var stream in streamsSubscribed)
                {
                    // The value name is the enum member name, and the count is written as a
                    // string: a member with 3 subscribers is stored as "3".
                    _registryHelper.WriteKey(Enum.GetName(stream.Key.GetType(), stream.Key), $@"{stream.Value}");
                }

                // The loop is rescheduled before the engine state is read, so it keeps running
                // while that state is null or invalid.
                _throttledInvoker.Trigger(CheckSubscriptions, UpdateInterval);

                var state = _deviceStreamStateObserver.CurrentValue;
                // With no engine state yet, stream counts are still written and engine counts are
                // skipped for this tick.
                if (state == null)
                     return;

                // Update diagnostics
                if (state.IsValid)
                { 
                    _registryHelper.Subkey = InteractionEngineDiagnosticsSubKey;

                    foreach (var engineStateProperty in state.Value.Properties)
                    {
                        // Each engine state property is read as a PropertyBag. Only properties
                        // with a subscriptionCount entry produce a value, named after the
                        // property.
                        var engineState = engineStateProperty.GetValueAs<PropertyBag>();

                        if (engineState.TryGetProperty("subscriptionCount", out var subscriptionCount))
                        {
                            _registryHelper.WriteKey(engineStateProperty.Name, subscriptionCount.Value);
                        }
                    }
                }
            }
        }

        protected override void DisposeManagedResources()
        {
            lock (_lock)
            {
                // Stop runs even if the loop never started, so disposal always deletes both
                // diagnostics subkeys.
                Stop();

                _registryMonitor.RegistryUpdated -= OnRegistryUpdated;
                _registryHelper.Close();
            }

            base.DisposeManagedResources();
        }
    }
}
