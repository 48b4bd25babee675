/*
 * Keeps the list of local devices by asking the stream engine for device URLs once at construction
 * and then about once a second. Each pass compares the reported URLs with the current list: a new
 * URL becomes an entry only if DeviceFactory can create a device for it, and that device is
 * disposed at once; URLs no longer reported are dropped. The list is replaced as a whole rather
 * than edited, and Changed fires only when a pass added or removed something.
 */
namespace Tobii.Experience.Streaming.DeviceAdapter.Devices
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading;
  using Device;
  using Definitions;
  using JetBrains.Annotations;
  using Logging.Abstractions;
  using Tobii.Tech.NETCommon.Timing;
  using ResultCode = Tobii.Experience.Streaming.DeviceAdapter.ResultCode;
  using Util;

  /// <summary>
  /// Discovers available devices.
  /// </summary>
  [UsedImplicitly]
  public sealed class DeviceDiscovery : IDeviceDiscovery
  {
    /// <inheritdoc />
    public event EventHandler Changed;

    private readonly ITimer _devicesCheckTimer;

    /// <summary>
    /// The timer has an infinite period and is re-armed at the end of each pass, so the next pass
    /// is scheduled only after the current one ends.
    /// </summary>
    private readonly TimeSpan _deviceEnumerationInterval = TimeSpan.FromSeconds(1);
    private readonly IDeviceFactory _deviceFactory;

    private readonly object _lock = new object();

    private readonly IStreamEngineWrapperFactory _streamEngineWrapperFactory;

    /// <summary>
    /// Each pass builds a new list and swaps it in, so a caller holding a list returned earlier
    /// does not see it change.
    /// </summary>
    private List<DiscoveredDevice> _devices = new List<DiscoveredDevice>();

    /// <inheritdoc />
    public List<DiscoveredDevice> Devices
    {
      get
      {
        lock (_lock)
        {
          return _devices;
        }
      }
      private set
      {
        lock (_lock)
        {
          _devices = value;
        }
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DeviceDiscovery"/> class.
    /// </summary>
    /// <param name="licenseProvider">License provider.</param>
    /// <param name="timerFactory">Timer factory.</param>
    /// <param name="userNameProvider">User name provider.</param>
    /// <param name="streamEngineWrapperFactory">SDK instance manager.</param>
    public DeviceDiscovery(
      ILicenseProvider licenseProvider, ITimerFactory timerFactory,
      IUserNameProvider userNameProvider, IStreamEngineWrapperFactory streamEngineWrapperFactory)
    {
      _streamEngineWrapperFactory = streamEngineWrapperFactory;
      _deviceFactory = new DeviceFactory(licenseProvider, streamEngineWrapperFactory, timerFactory.TimeProvider,
        userNameProvider, false);

      // The first pass runs synchronously, so Devices is filled before the timer exists; no
      // handler can be attached to Changed yet at this point.
      EnumerateDevices();

      _devicesCheckTimer = timerFactory.Create(EnumerateDevices, null,
        _deviceEnumerationInterval, Timeout.InfiniteTimeSpan);
    }

    /// <inheritdoc />
    public void Dispose()
    {
      _devicesCheckTimer.Dispose();
    }

    private void EnumerateDevices(object state)
    {
      EnumerateDevices();

      _devicesCheckTimer.Change(_deviceEnumerationInterval, Timeout.InfiniteTimeSpan);
    }

    private void EnumerateDevices()
    {
      var resultCode = _streamEngineWrapperFactory.EnumerateLocalDeviceUrls(out var deviceUrls);
      if (resultCode != ResultCode.Success)
      {
        // On failure the pass is skipped and the current list stays as it is.
        return;
      }

      // Works on a copy so the published list is untouched until the swap at the end.
      var devices = new List<DiscoveredDevice>(Devices);
      // URLs are matched by ordinal comparison with the stored URI's original string, so a URL
      // written differently counts as a new device.
      var newDevices = deviceUrls
        .Where(url => devices.All(d => d.Uri.OriginalString != url))
        .ToList();
      var removedDevices = devices.Where(device => !deviceUrls.Contains(device.Uri.OriginalString)).ToList();

      var touched = false;
      // All devices found in one pass share this timestamp.
      var timestamp = MonotonicTimestamp.Now();

      foreach (var deviceUrl in newDevices)
      {
        IInternalDevice device;
        var result = _deviceFactory.Create(new Uri(deviceUrl), out device);
        if (result != ResultCode.Success)
        {
          // A URL whose device cannot be created is left out and tried again on the next pass,
          // since it is still missing from the list.
          continue;
        }

        devices.Add(new DiscoveredDevice
        {
          Uri = device.Uri,
          IntegrationType = device.IntegrationType,
          Timestamp = timestamp
        });

        touched = true;

        // The device is created here only to read its URI and integration type.
        device.Dispose();
      }

      foreach (var device in removedDevices)
      {
        devices.Remove(device);

        touched = true;
      }

      if (!touched)
      {
        return;
      }

      this.LogInfo("Discovered devices: " + string.Join(",", devices.Select(d => d.Uri.OriginalString)));

      Devices = devices;

      // Raised on whichever thread ran the pass and outside the lock; DefaultDeviceSelection
      // handles it by reading Devices again.
      Changed?.Invoke(this, EventArgs.Empty);
    }
  }

  /// <summary>
  /// Discovered device info.
  /// </summary>
  public struct DiscoveredDevice
  {
    /// <summary>
    /// URI of the device.
    /// </summary>
    public Uri Uri { get; set; }

    /// <summary>
    /// Device integration type.
    /// </summary>
    public string IntegrationType { get; set; }

    /// <summary>
    /// Timestamp of the device.
    /// </summary>
    public MonotonicTimestamp Timestamp { get; set; }
  }
}
