/*
 * Picks one device out of the discovery list and republishes it as Device whenever the choice
 * changes. Each refresh copies the list, lets the last-connected manager update from it, sorts it
 * and takes the first entry. This runs once in the constructor and again on every discovery
 * Changed event until Dispose unsubscribes. The factory hands the same last-connected manager to
 * every selection it creates.
 */
using System;
using System.Linq;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.DeviceAdapter.Devices;

namespace Tobii.Tech.NETCommon.TrackingDevice
{
    public sealed class TobiiDefaultDeviceSelection : IDeviceSelection
    {
        private readonly IDeviceDiscovery _deviceDiscovery;
        private readonly ILastConnectedDeviceManager _lastConnectedDeviceManager;

        public TobiiDefaultDeviceSelection(IDeviceDiscovery deviceDiscovery, ILastConnectedDeviceManager lastConnectedDeviceManager)
        {
            _lastConnectedDeviceManager = lastConnectedDeviceManager;
            _deviceDiscovery = deviceDiscovery;
            // This runs before any handler can be attached, so the initial choice is set without
            // notifying anyone.
            RefreshDeviceSelection();
            _deviceDiscovery.Changed += DeviceDiscoveryOnChanged;
        }

        public event EventHandler<Uri> Changed;

        public Uri Device
        {
            get => _device;
            private set
            {
                // Uri equality means an unchanged choice after a refresh neither logs nor raises
                // Changed.
                if(value == _device) return;

                _device = value;
                this.LogInfo($"Device selected: {_device?.OriginalString}");
                Changed?.Invoke(this, _device);
            }
        }

        private void DeviceDiscoveryOnChanged(object sender, EventArgs e)
        {
            RefreshDeviceSelection();
        }

        private void RefreshDeviceSelection()
        {
            var deviceListCopy = _deviceDiscovery.Devices.ToList();

            // Updating the manager before sorting lets a newly adopted last-connected device win
            // the ordering below within this same refresh.
            _lastConnectedDeviceManager?.UpdateLastConnectedDevice(deviceListCopy);
            
            deviceListCopy.Sort((lhs, rhs) =>
            {
                var lhsIsPeripheralOrExternalDisplay = lhs.IntegrationType == "Peripheral" ||
                                                       lhs.IntegrationType == "External_display";

                var rhsIsPeripheralOrExternalDisplay = rhs.IntegrationType == "Peripheral" ||
                                                       rhs.IntegrationType == "External_display";

                // Sort Peripheral and External Display at top.
                if (lhsIsPeripheralOrExternalDisplay && !rhsIsPeripheralOrExternalDisplay)
                {
                    return -1;
                }

                if (!lhsIsPeripheralOrExternalDisplay && rhsIsPeripheralOrExternalDisplay)
                {
                    return 1;
                }
                
                // Sort the last connected device to the top.
                if (_lastConnectedDeviceManager != null && _lastConnectedDeviceManager.Device != null)
                {
                    if (lhs.Uri.Equals(_lastConnectedDeviceManager.Device))
                    {
                        return -1;
                    }

                    if (rhs.Uri.Equals(_lastConnectedDeviceManager.Device))
                    {
                        return 1;
                    }
                }

                // Remaining ties break by ordinal Uri string, so the result does not depend on
                // discovery order.
                return string.CompareOrdinal(lhs.Uri.OriginalString, rhs.Uri?.OriginalString);
            });

            // An empty device list gives the default device, whose Uri is null: the selection is
            // cleared.
            Device = deviceListCopy.FirstOrDefault().Uri;
        }

        public void Dispose()
        {
            _deviceDiscovery.Changed -= DeviceDiscoveryOnChanged;
        }

        private Uri _device;
    }

    public class TobiiDefaultDeviceSelectionFactory : IDeviceSelectionFactory
    {
        private readonly ILastConnectedDeviceManager _lastConnectedDeviceManager;

        public TobiiDefaultDeviceSelectionFactory(ILastConnectedDeviceManager lastConnectedDeviceManager)
        {
            _lastConnectedDeviceManager = lastConnectedDeviceManager;
        }

        public IDeviceSelection Create(IDeviceDiscovery deviceDiscovery)
        {
            return new TobiiDefaultDeviceSelection(deviceDiscovery, _lastConnectedDeviceManager);
        }
    }
}
