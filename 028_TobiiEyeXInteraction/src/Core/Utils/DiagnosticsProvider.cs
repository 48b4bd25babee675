/*
 * Mirrors stream subscription counts into the current user's registry while the DiagnosticsEnabled
 * value under SOFTWARE\Tobii\EyeX reads exactly "1". The constructor and the registry monitor
 * callback both read that flag, then start or stop the work. While running, CheckSubscriptions
 * runs through the throttled invoker about once a second. Each pass writes this process's
 * subscribed streams to one subkey and the engine's subscription counts to another, then schedules
 * the next pass. Stop deletes both subkeys. All steps run under one lock, because the shared
 * registry helper has a mutable Subkey that each step must set right before it reads or writes.
 */
namespace Tobii.EyeX.Interaction.Core.Utils
{
  using System;
  using Tobii.Interaction;
  using Microsoft.Win32;
  using Tech.NETCommon.ClrExtensions;
  using Tech.NETCommon.Registry;
  using Tech.NETCommon.Timing;
  using Tech.NETCommon.TrackingDevice.API;
  using Tobii.EyeX.Interaction.Foundation.EngineStates;
  using Tobii.Interaction.Model;

  /// <summary>
  /// The Diagnostics provider class represents a class that can
  /// report internals to the registry.
  /// </summary>
  public class DiagnosticsProvider : DisposableBase, IDiagnosticsProvider
  {
    /// <summary>
    /// Both diagnostics subkeys are written while running and deleted again by Stop.
    /// </summary>
    private static readonly string InteractionDiagnosticsSubKey = "SOFTWARE\\Tobii\\EyeX\\Diagnostics\\Interaction";
    private static readonly string InteractionEngineDiagnosticsSubKey = "SOFTWARE\\Tobii\\EyeX\\Diagnostics\\InteractionEngine";
    /// <summary>
    /// Delay between two CheckSubscriptions passes.
    /// </summary>
    private static readonly TimeSpan UpdateInterval = TimeSpan.FromMilliseconds(1000);
    private readonly IStreamManager _streamManager;
    private readonly IRegistryMonitor _registryMonitor;
    private readonly ThrottledInvoker _throttledInvoker;
    private readonly IRegistryHelper _registryHelper;
    private readonly IDeviceStreamStateObserver _deviceStreamStateObserver;
    private readonly IContext _context;
    private bool _running;
    /// <summary>
    /// Guards _running and the registry helper's Subkey, which every step overwrites before it
    /// reads or writes.
    /// </summary>
    private readonly object _lock;

    /// <summary>
    /// Constructor
    /// </summary>
    public DiagnosticsProvider(IRegistryHelper registryHelper, IRegistryMonitorFactory registryMonitorFactory, IStreamManager streamManager, ITimerFactory timerFactory, IDeviceStreamStateObserver deviceStreamStateObserver, IContext context)
    {
      _lock = new object();
      _registryHelper = registryHelper;
      // Every Subkey set later is relative to HKEY_CURRENT_USER.
      _registryHelper.SetBaseKey(RegistryHive.CurrentUser, RegistryView.Default);

      _streamManager = streamManager;
      _throttledInvoker = new ThrottledInvoker(timerFactory);

      _registryMonitor = registryMonitorFactory.CreateRegistryMonitor(Registry.CurrentUser, "SOFTWARE\\Tobii\\EyeX", false);
      _registryMonitor.RegistryUpdated += OnRegistryUpdated;
      _context = context;
      this._deviceStreamStateObserver = deviceStreamStateObserver;

      // Make sure we're in sync
      lock (_lock)
      {
        // The lock is needed here too, because RegistryUpdated is already wired above and could
        // fire during this first check.
        if (GetDiagnostics())
        {
          Start();
        }
      }
    }

    /// <summary>
    /// Acts only when the flag and the running state disagree, so repeated notifications with an
    /// unchanged value do nothing.
    /// </summary>
    private void OnRegistryUpdated(object sender, EventArgs e)
    {
      lock (_lock)
      {
        var isEnabled = GetDiagnostics();

        if (isEnabled && !_running)
        {
          Start();
        }
        else
        {
          if (!isEnabled && _running)
          {
            Stop();
          }
        }
      }
    }

    private void Start()
    {
      _running = true;
      _throttledInvoker.Trigger(CheckSubscriptions, UpdateInterval);
    }

    private void Stop()
    {
      // Both subkeys are removed so that no stale counts remain once diagnostics are off.
      _registryHelper.Subkey = InteractionDiagnosticsSubKey;
      _registryHelper.DeleteSubkey();

      _registryHelper.Subkey = InteractionEngineDiagnosticsSubKey;
      _registryHelper.DeleteSubkey();

      // Reset drops the pending pass, and _running is cleared under the lock, so a pass that was
      // already dispatched returns at its _running check.
      _throttledInvoker.Reset();
      _running = false;
    }

    /// <summary>
    /// A missing or empty value and any text other than "1" count as disabled; for example "true"
    /// or "0" both return false.
    /// </summary>
    private bool GetDiagnostics()
    {
      _registryHelper.Subkey = "SOFTWARE\\Tobii\\EyeX";
      var diagnosticsEnabled = _registryHelper.ReadKey("DiagnosticsEnabled");
      if (string.IsNullOrEmpty(diagnosticsEnabled))
      {
        return false;
      }

      return diagnosticsEnabled == "1";
    }

    private void CheckSubscriptions()
    {
      lock (_lock)
      {
        if (!_running)
        {
          return;
        }

        // Get interaction engine subscriptions from this process
        _registryHelper.Subkey = InteractionDiagnosticsSubKey;
        foreach (var sub in _streamManager.StreamsSubscribed())
        {
          // The value name is the enum member name, looked up through the key's runtime type, and
          // the data is the count's ToString.
          _registryHelper.WriteKey(Enum.GetName(sub.Key.GetType(), sub.Key), sub.Value.ToString());
        }

        // The next pass is scheduled before the engine part, so the early return below does not
        // end the loop.
        _throttledInvoker.Trigger(CheckSubscriptions, UpdateInterval);

        // Get engine subscriptions from the engine interaction state
        var deviceEngineStreams = _deviceStreamStateObserver.CurrentValue;

        // With no valid engine state, only the engine subkey is left untouched for this pass.
        if (deviceEngineStreams == null || !deviceEngineStreams.IsValid)
        {
          return;
        }

        _registryHelper.Subkey = InteractionEngineDiagnosticsSubKey;

        foreach (var subscription in deviceEngineStreams.Value.Properties)
        {
          // As we get the property as an interactionItem, there should be the property "subscriptionCount" and the value as the count
          if (subscription.GetValueAs<PropertyBag>().TryGetProperty("subscriptionCount", out Tobii.EyeX.Client.Property count))
          {
            // Only entries whose property bag holds subscriptionCount are written, named after the
            // subscription.
            _registryHelper.WriteKey(subscription.Name, count.Value);
          }
        }
      }
    }

    /// <summary>
    /// Stop runs even when diagnostics were never started, so both subkeys are deleted on dispose
    /// either way.
    /// </summary>
    protected override void DisposeManagedResources()
    {
      lock (_lock)
      {
        Stop();

        _registryMonitor.RegistryUpdated -= OnRegistryUpdated;
        // The helper is closed last because Stop still needs it to delete the subkeys.
        _registryHelper.Close();
      }

      base.DisposeManagedResources();
    }
  }
}
