namespace Tobii.Experience.Streaming.DeviceAdapter.Devices
{
  using System;
  using System.Linq;
  using JetBrains.Annotations;
  using Logging.Abstractions;

  /// <summary>
  /// Provides device connection creator when client does not specify which
  /// device to connect to.
  /// </summary>
  [UsedImplicitly]
  public sealed class DefaultDeviceSelection : IDeviceSelection
  {
    /// <summary>
    /// Discovery is shared; this class only reads Devices and listens for Changed.
    /// </summary>
    private readonly IDeviceDiscovery _deviceDiscovery;
    private Uri _device;

    /// <inheritdoc />
    public Uri Device
    {
      get { return _device; }
      private set
      {
        // Uri equality compares by value, so a rescan that yields the same address raises no
        // Changed.
        if (value == _device)
        {
          return;
        }

        _device = value;
        this.LogInfo("Device selected: " + _device?.OriginalString);
        Changed?.Invoke(this, _device);
      }
    }

    /// <inheritdoc />
    public event EventHandler<Uri> Changed;

    /// <summary>
    /// Initializes a new instance of the <see cref="DefaultDeviceSelection"/> class.
    /// </summary>
    /// <param name="deviceDiscovery">Device discovery that finds available devices.</param>
    public DefaultDeviceSelection(IDeviceDiscovery deviceDiscovery)
    {
      _deviceDiscovery = deviceDiscovery;
      RefreshDeviceSelection();
      _deviceDiscovery.Changed += DeviceDiscoveryOnChanged;
    }

    private void DeviceDiscoveryOnChanged(object sender, EventArgs e)
    {
      RefreshDeviceSelection();
    }

    private void RefreshDeviceSelection()
    {
      var devices = _deviceDiscovery.Devices.ToList();
      // With no devices FirstOrDefault returns a default DiscoveredDevice whose Uri is null, so
      // the selection becomes null rather than throwing.
      Device = devices.FirstOrDefault().Uri;
    }

    /// <inheritdoc />
    public void Dispose()
    {
      _deviceDiscovery.Changed -= DeviceDiscoveryOnChanged;
    }
  }
}
