/*
 * Keeps a set of connected USB device interface ids for one vendor id and reports them as parsed
 * vendor, product and serial values. StartAsync first enumerates enabled interfaces that match a
 * query, then starts a system-wide DeviceWatcher whose Updated events add or remove ids; each
 * change raises ConnectedDevicesChanged. When an id is added while the provider holds no stored
 * product id, that id's product id is formatted and saved. Stop detaches the handler and drops the
 * watcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Tobii.Experience.Logging;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.Tech.NETCommon.UWP
{
    public class TobiiDeviceInformation
    {
        public ushort VendorId { get; set; }
        public ushort ProductId { get; set; }
        public string SerialNumber { get; set; }

        public override int GetHashCode()
        {
            unchecked {
                int hash = 31;
                // With ushort hashing to its own value, VendorId 1, ProductId 2 and a null
                // SerialNumber give 31*37+1 = 1148, then 1148*37+2 = 42478, then 42478*37+0 =
                // 1571686.
                hash = hash * 37 + VendorId.GetHashCode();
                hash = hash * 37 + ProductId.GetHashCode();
                hash = hash * 37 + (SerialNumber?.GetHashCode() ?? 0);
                return hash;
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null) {
                return false;
            }

            // Equality is decided only by comparing the hash codes built above.
            return GetHashCode() == obj.GetHashCode();
        }
    }

    public class TobiiDeviceWatcher : ITobiiDeviceWatcher
    {
        // ---- Private fields
        private readonly IFirstConnectedPidProvider _firstConnectedPidProvider;
        /// <summary>
        /// Raw interface ids; parsing happens only when ConnectedDevices is read.
        /// </summary>
        private readonly HashSet<string> _connectedTrackers;
        private DeviceWatcher _deviceWatcher;

        // ---- Constructors
        public TobiiDeviceWatcher(IFirstConnectedPidProvider firstConnectedPidProvider)
        {
            _firstConnectedPidProvider = firstConnectedPidProvider;
            _connectedTrackers = new HashSet<string>();
        }

        public event Action ConnectedDevicesChanged;

        public ICollection<TobiiDeviceInformation> ConnectedDevices
        {
            get {
                // Ids that fail to parse become null entries. Distinct uses the Equals above, so
                // two interface ids with the same vendor, product and serial collapse into one
                // entry.
                return _connectedTrackers
                    .Select(ParseDeviceUri)
                    .Distinct()
                    .ToArray();
            }
        }

        public async Task ScanForAndStoreFirstEverConnectedTrackerAsync()
        {
            if (!string.IsNullOrEmpty(_firstConnectedPidProvider.FirstConnectedTobiiPID)) {
                await Task.CompletedTask;
            }

            await StartAsync();
        }

        public async Task StartAsync()
        {
            // ---- Check already connected trackers
            var vid = 0x2104;

            // The interpolated vid is written in decimal (8452), as the query syntax expects here,
            // while the watcher handler matches the hex form in the id text.
            string aqsFilter =
                "System.Devices.InterfaceClassGuid:=\"{DEE824EF-729B-4A0E-9C14-B7117D33A817}\" AND "
                + "System.Devices.InterfaceEnabled:=System.StructuredQueryType.Boolean#True " +
                $"AND System.DeviceInterface.WinUsb.UsbVendorId:={vid}";

            var deviceInformationCollection = await DeviceInformation.FindAllAsync(aqsFilter, null);
            foreach (var device in deviceInformationCollection) {
                if (!_connectedTrackers.Contains(device.Id)) {
                    // Only the first new device seen while the provider is empty gets saved; after
                    // that the provider is non-empty and later devices are skipped.
                    if (string.IsNullOrEmpty(_firstConnectedPidProvider.FirstConnectedTobiiPID)) {
                        SaveFirstEverConnectedPID(device.Id);
                    }

                    _connectedTrackers.Add(device.Id);
                    ConnectedDevicesChanged?.Invoke();
                }
            }

            // ---- Watch future devices
            _deviceWatcher = DeviceInformation.CreateWatcher();
            _deviceWatcher.Updated += DeviceWatcherUpdated;
            _deviceWatcher.Start();
        }

        public void Stop()
        {
            if (_deviceWatcher == null)
            {
                return;
            }

            _deviceWatcher.Updated -= DeviceWatcherUpdated;
            _deviceWatcher.Stop();
            _deviceWatcher = null;
        }

        private void DeviceWatcherUpdated(DeviceWatcher sender, DeviceInformationUpdate args)
        {
            // Verbatim string, so the backslashes are literal and the prefix matches USB interface
            // ids carrying that vendor id in hex.
            if (!(args.Id.StartsWith(@"\\?\USB#VID_2104"))) {
                return;
            }

            if (IsConnected(args.Properties) && !_connectedTrackers.Contains(args.Id)) {
                if (string.IsNullOrEmpty(_firstConnectedPidProvider.FirstConnectedTobiiPID)) {
                    SaveFirstEverConnectedPID(args.Id);
                }

                _connectedTrackers.Add(args.Id);
                ConnectedDevicesChanged?.Invoke();
            } else if (_connectedTrackers.Contains(args.Id)) {
                _connectedTrackers.Remove(args.Id);
                ConnectedDevicesChanged?.Invoke();
            }
        }

        private bool IsConnected(IReadOnlyDictionary<string, object> properties)
        {
            // True only when the property is present, is a boxed bool, and is true.
            return (properties.TryGetValue("System.Devices.InterfaceEnabled", out var enabledState) &&
                    enabledState is bool && (bool)enabledState);
        }

        private TobiiDeviceInformation ParseDeviceUri(string uri)
        {
            if (uri == null || !uri.StartsWith(@"\\?\")) {
                return null;
            }

            // An example of uri: \\?\USB#VID_8A87&PID_0C03#37c83dc446ca#{dee824ef-729b-4a0e-9c14-b7117d33a817}
            // According to http://msdn.microsoft.com/en-us/library/windows/hardware/ff540185.aspx
            // the \\?\ prefix indicates that what follows is a device interface path, the # symbols
            // break up the instance path into segments. The second segment contains the VID/PID and
            // the third segment is the serial number, and the last is the device interface guid.
            var segments = (uri.Substring(4)).Split('#');
            if (segments.Length != 4) {
                return null;
            }

            var usbIdSegment = segments[1];
            // Parse "VID_8A87&PID_0C03" into [ 0x8A87, 0x0C03 ].
            var pidVid = usbIdSegment.Split('&')
                .Select(x => x.Substring(x.IndexOf('_') + 1))
                .Select(x => ushort.Parse(x, System.Globalization.NumberStyles.HexNumber))
                .ToArray();

            var serialNumber = segments[2];
            return new TobiiDeviceInformation {
                VendorId = pidVid[0],
                ProductId = pidVid[1],
                SerialNumber = serialNumber
            };
        }

        private void SaveFirstEverConnectedPID(string deviceUri)
        {
            var deviceInformation = ParseDeviceUri(deviceUri);

            // X4 pads to four hex digits: ProductId 0x0C03 becomes "PID_0C03".
            string pid = $"PID_{deviceInformation.ProductId:X4}";
            _firstConnectedPidProvider.FirstConnectedTobiiPID = pid;

            this.LogInfo("Found and saved first ever connected tracker");
            this.LogDebug($"Found and saved first ever connected tracker with pid={pid}");
        }
    }
}
