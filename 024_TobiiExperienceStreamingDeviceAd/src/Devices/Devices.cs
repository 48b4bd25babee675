/*
 * Holds the one active device and replaces it whenever the selected URI changes. A private
 * DeviceSelectionFilter sits between the outer selection and this class: it passes selection
 * changes through, but when the device factory reports a connection failure it publishes null for
 * five seconds and then reads the outer selection again. Each published URI goes to
 * DeviceFactory.Create, and a null result is replaced by a NullDevice, so Device holds an instance
 * until Dispose. Setting Device stops and disposes the old instance, starts the new one and raises
 * Changed.
 */
namespace Tobii.Experience.Streaming.DeviceAdapter.Devices
{
  using System;
  using System.Threading;
  using Definitions;
  using Device;
  using JetBrains.Annotations;
  using Tobii.Tech.NETCommon.Timing;
  using Util;

  /// <summary>
  /// Class of device hotplug handling.
  /// </summary>
  [UsedImplicitly]
  internal sealed class Devices : IDevices
  {
    /// <inheritdoc />
    public event EventHandler<IInternalDevice> Changed;

    private class DeviceSelectionFilter : IDeviceSelection
    {
      private readonly IDeviceSelection _deviceSelection;
      private readonly IDeviceConnectionFailed _deviceConnectionFailed;
      private readonly ITimerFactory _timerFactory;
      /// <summary>
      /// Time the filter holds a null selection after a connection failure before it reads the
      /// outer selection again.
      /// </summary>
      private static readonly TimeSpan ResetInterval = TimeSpan.FromSeconds(5);

      private ITimer _timer;
      private readonly object _lock = new object();

      public event EventHandler<Uri> Changed;

      private Uri _device;

      public Uri Device
      {
        get { return _device; }
        private set
        {
          // Uri equality compares values, so publishing the same URI again raises no Changed.
          if (_device == value)
          {
            return;
          }

          _device = value;

          Changed?.Invoke(this, _device);
        }
      }

      public DeviceSelectionFilter(
        IDeviceSelection deviceSelection, IDeviceConnectionFailed deviceConnectionFailed,
        ITimerFactory timerFactory)
      {
        _deviceSelection = deviceSelection;
        _deviceConnectionFailed = deviceConnectionFailed;
        _timerFactory = timerFactory;

        Device = deviceSelection.Device;

        deviceSelection.Changed += OnDeviceSelectionChanged;
        deviceConnectionFailed.Failed += OnDeviceConnectionFailed;
      }

      private void OnDeviceSelectionChanged(object sender, Uri uri)
      {
        lock (_lock)
        {
          // A real selection change cancels any pending retry, so the timer cannot later replace
          // the new choice.
          ResetTimer();

          Device = uri;
        }
      }

      private void OnDeviceConnectionFailed(object sender, Uri uri)
      {
        lock (_lock)
        {
          // Publishing null tears down the current device; after ResetInterval the outer choice
          // comes back, so a failure at 0 s retries the same URI at about 5 s.
          _timer = _timerFactory.Create(OnTimer, null, ResetInterval, Timeout.InfiniteTimeSpan);
          Device = null;
        }
      }

      private void OnTimer(object state)
      {
        lock (_lock)
        {
          // Going from null back to the URI raises Changed, which makes Devices create the device
          // again.
          Device = _deviceSelection.Device;

          ResetTimer();
        }
      }

      private void ResetTimer()
      {
        _timer?.Dispose();
        _timer = null;
      }

      public void Dispose()
      {
        _deviceSelection.Changed -= OnDeviceSelectionChanged;
        _deviceConnectionFailed.Failed -= OnDeviceConnectionFailed;
        lock (_lock)
        {
          ResetTimer();
        }
      }
    }

    private readonly IDeviceSelection _deviceSelection;
    private readonly IDeviceFactory _deviceFactory;

    public Devices(
      IStreamEngineWrapperFactory streamEngineWrapperFactory, ILicenseProvider licenseProvider,
      IDeviceSelection deviceSelection, ITimerFactory timerFactory, IUserNameProvider userNameProvider,
      bool extendedCapabilitiesCheck)
    {
      _deviceFactory = new DeviceFactory(licenseProvider, streamEngineWrapperFactory, timerFactory.TimeProvider,
        userNameProvider, extendedCapabilitiesCheck);

      // The factory that creates devices is also the source of the connection failures the filter
      // reacts to.
      _deviceSelection = new DeviceSelectionFilter(deviceSelection, (IDeviceConnectionFailed)_deviceFactory, timerFactory);
      _deviceSelection.Changed += OnDeviceSelection;

      UpdateDevice();
    }

    private void OnDeviceSelection(object sender, Uri e)
    {
      UpdateDevice();
    }

    private void UpdateDevice()
    {
      IInternalDevice newDevice;
      // Only whether a device came back matters here; the result code is not read.
      _deviceFactory.Create(_deviceSelection.Device, out newDevice);
      Device = newDevice ?? new NullDevice();
    }

    private IInternalDevice _device = new NullDevice();

    public IInternalDevice Device
    {
      get { return _device; }
      private set
      {
        // Interface references compare by identity, so a new NullDevice always differs from the
        // current one and still replaces it.
        if (_device == value)
        {
          return;
        }

        // The old device is stopped and disposed before the new one starts, so two devices never
        // run at the same time.
        _device.Stop();
        _device.Dispose();
        _device = value;
        _device.Start();

        // Handlers receive the new device, which may be a NullDevice.
        Changed?.Invoke(this, _device);
      }
    }

    public void Dispose()
    {
      _deviceSelection.Changed -= OnDeviceSelection;
      (_deviceSelection as IDisposable)?.Dispose();
      // The selection is unhooked and the filter with its timer is disposed first, so no new
      // selection arrives while the device is torn down.
      _device.Stop();
      _device.Dispose();
      _device = null;
    }
  }
}
