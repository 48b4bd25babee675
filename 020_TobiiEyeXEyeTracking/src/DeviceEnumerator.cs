/*
 * Keeps a set of descriptors for the eye trackers that are currently connected and tells listeners
 * whenever that set has been rebuilt. A rebuild pass is started by the USB finder reporting a
 * tracker found or removed, by the device state becoming ApplicationReady, or by Refresh. Each
 * pass enumerates tracker URIs on the thread pool and, under a lock, drops URIs that vanished. It
 * probes each new URI by connecting with its own event loop thread, then raises DeviceInfosChanged
 * with the set. A tracker that fails the probe has its device state polled and, in one state, its
 * metadata copied into the state manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Framework.States;
using Tobii.Gaze.Core;
using Tobii.Gaze.Core.Internal;

namespace Tobii.EyeX.EyeTracking
{
    /// <summary>
    /// This class tries to keep track of the connected eyetrackers. This is done by 
    /// enumerating the eyetrackers and checking them against resource nuri:s.
    /// </summary>
    internal class DeviceEnumerator : IDeviceEnumerator
    {
        /// <summary>
        /// Lookups by URI work with placeholder descriptors because DeviceDescriptor compares and
        /// hashes on Uri alone, so a descriptor holding only a Uri matches the stored entry with
        /// the same Uri.
        /// </summary>
        private readonly HashSet<DeviceDescriptor> _connectedDeviceUriInfos = new HashSet<DeviceDescriptor>();
        /// <summary>
        /// Serialises the diff and update of the set, since several update passes can be in flight
        /// at once from different triggers.
        /// </summary>
        private readonly object _lock = new object();
        private readonly IStateManager _stateManager;
        private readonly IUsbTrackerFinder _usbTrackerFinder;
        private readonly IEyeTrackingComponentFactory _factory;
        private readonly IEyeTrackerCoreLibrary _eyeTrackerCoreLibrary ;
        private readonly IDeviceStatusManager _deviceStatusManager;

        public event EventHandler<DeviceDescriptorsEventArgs> DeviceInfosChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceEnumerator"/> class.
        /// </summary>
        /// <param name="factory">The abstract eye tracker component factory.</param>
        /// <param name="stateManager">The state manager interface.</param>
        public DeviceEnumerator(IEyeTrackingComponentFactory factory, 
            IStateManager stateManager,
            IUsbTrackerFinder usbTrackerFinder,
            IDeviceStatusManager deviceStatusManager,
            IEyeTrackerCoreLibrary eyeTrackingCoreLibrary)
        {
            _factory = factory;
            _eyeTrackerCoreLibrary = eyeTrackingCoreLibrary;
            _stateManager = stateManager;
            _deviceStatusManager = deviceStatusManager;
            // These subscriptions are made for the object's lifetime and are removed again in
            // Dispose.
            _deviceStatusManager.DeviceStateChanged += OnDeviceStateChanged;
            _usbTrackerFinder = usbTrackerFinder;
            _usbTrackerFinder.TrackerFound += OnTrackerFound;
            _usbTrackerFinder.TrackerRemoved += OnTrackerRemoved;
        }

        private void OnDeviceStateChanged(object sender, DeviceState state)
        {
            // Every other state is ignored; only reaching ApplicationReady forces a
            // re-enumeration.
            if (state == DeviceState.ApplicationReady)
                Refresh();
        }

        /// <summary>
        /// Begin enumeration.
        /// </summary>
        public void Start()
        {
            _usbTrackerFinder.Start();
        }

        /// <summary>
        /// Stop enumeration.
        /// </summary>
        public void Stop()
        {
            _usbTrackerFinder.Stop();
        }

        public void Refresh()
        {
            UpdateDeviceList();
        }

        /// Called when usb tracker finder finds a tracker.
        private void OnTrackerFound(object sender, EventArgs e)
        {
            this.LogDebug("ENUMERATOR OnTrackerFound!");
            UpdateDeviceList();
        }

        /// Called when usb tracker finder loses contact with a tracker.
        private void OnTrackerRemoved(object sender, EventArgs e)
        {
            this.LogDebug("ENUMERATOR OnTrackerRemoved!");
            // The list is re-enumerated so the removed device is dropped before the change is raised.
            UpdateDeviceList();
        }

        /// <summary>
        /// Returns to its caller at the first await, and the rest of the pass runs after
        /// enumeration completes. If enumeration throws, the error is logged and the set and
        /// listeners are left untouched for that pass.
        /// </summary>
        async private void UpdateDeviceList()
        {
            var enumeration = Task.Run(() => _eyeTrackerCoreLibrary.GetConnectedEyeTrackers());
            try
            {
                await enumeration;
            }
            catch (Exception ex)
            {
                this.LogError("ENUMERATOR Failed to enumerate connected devices: " + ex.Message);
                return;
            }
            // The task has already been awaited successfully here, so Result does not block.
            var connectedDevices = enumeration.Result;
            lock (_lock)
            {
                // Both queries are lazy. They are copied with ToArray before each loop because
                // changing a HashSet while it is being enumerated throws. Example: the set holds A
                // and B and enumeration returns B and C, so A is removed and C is added.
                var toRemove = _connectedDeviceUriInfos.Select(uiuriinfo => uiuriinfo.Uri).Where((uri) => !connectedDevices.Contains(uri));
                // The placeholder descriptor only carries the Uri, which is all that Contains
                // compares.
                var toAdd = connectedDevices.Select(uri => uri).Where(uri => !_connectedDeviceUriInfos.Contains(new DeviceDescriptor
                {
                    Uri = uri,
                    DeviceInfo = new DeviceInfo(),
                    StreamTypeIds = null
                }));

                foreach (Uri uri in toRemove.ToArray())
                {
                    this.LogDebug("ENUMERATOR removing device: " + uri);
                    // Matches the stored entry through its Uri, whatever DeviceInfo and stream
                    // types that entry holds.
                    bool removeResult = _connectedDeviceUriInfos.Remove(new DeviceDescriptor { Uri = uri, DeviceInfo = new DeviceInfo(), IsBuiltInDevice = false });
                    if (!removeResult)
                        this.LogDebug("ENUMERATOR Failed to remove device from hashset, uri: " + uri);
                }

                foreach (Uri uri in toAdd.ToArray())
                {
                    this.LogDebug("ENUMERATOR Adding new device: " + uri);
                    var eyeTracker = _factory.CreateExtendedEyeTracker(uri);
                    eyeTracker.EyeTrackerError += OnEtError;
                    // The event loop thread is started before Connect, so the loop is already
                    // running while the tracker is queried.
                    var etThread = CreateAndRunEventLoopThread(eyeTracker);
                    try
                    {
                        eyeTracker.Connect();
#pragma warning disable 618
                        var deviceInfo = eyeTracker.GetDeviceInfo();
                        // The device counts as built in when its configuration cannot be written.
                        var isBuiltInDevice = !eyeTracker.IsXConfigWritable();
#pragma warning restore 618
                        // Each enumerated stream type's numeric Id is cast to StreamTypeId.
                        var streamTypeIds = eyeTracker.EnumerateStreamTypes().Select(type => (StreamTypeId)type.Id);
                        this.LogDebug("ENUMERATOR Got device info platform type (gen): " + deviceInfo.Generation);
                        // Add returns false only when a descriptor with the same Uri is already in
                        // the set.
                        if (!_connectedDeviceUriInfos.Add(new DeviceDescriptor { DeviceInfo = deviceInfo, Uri = uri, StreamTypeIds = streamTypeIds, IsBuiltInDevice = isBuiltInDevice }))
                            this.LogDebug("ENUMERATOR Failed to add new device to hashset, uri: " + uri);
                        eyeTracker.Disconnect();
                    }
                    catch (Exception)
                    {
                        // Any failure while probing leaves the URI out of the set, so it shows up
                        // in toAdd again on the next pass and is probed once more.
                        UpgradeTrackerInBootloaderMode(eyeTracker);
                    }
                    finally
                    {
                        // The teardown order matters: the loop is broken and its thread joined
                        // before Dispose, so RunEventLoop is no longer running on a disposed
                        // tracker.
                        eyeTracker.EyeTrackerError -= OnEtError;
                        eyeTracker.BreakEventLoop();
                        etThread.Join();
                        eyeTracker.Dispose();
                    }
                }

                foreach (var device in _connectedDeviceUriInfos)
                {
                    this.LogDebug($"ENUMERATOR Deviceinfos uri: {device.Uri}, gen: {device.DeviceInfo.Generation}");
                }

                // The event is raised on every successful pass, even when nothing was added or
                // removed, and the live set itself is handed to the handlers.
                DeviceInfosChanged.Raise(this, new DeviceDescriptorsEventArgs(_connectedDeviceUriInfos));
            }
        }

        private void UpgradeTrackerInBootloaderMode(IExtendedEyeTracker tracker)
        {
            this.LogDebug(string.Format("Polling device state for {0}", tracker.Uri));

            bool upgradeFirmware = false;
            var wait = new AutoResetEvent(false);
            // The callback records the generation and the reported state on the status manager. It
            // flags the firmware path for state value 1 and then releases the waiting thread.
            DeviceStateCallback stateCallback = (state, error) =>
            {
                _deviceStatusManager.SetDeviceGeneration("IS4");
                _deviceStatusManager.DeviceState = (DeviceState)state;
                if (1 == state)
                {
                    upgradeFirmware = true;
                }
                wait.Set();
            };

            tracker.GetDeviceState(stateCallback);
            // If no callback arrives within two seconds, upgradeFirmware stays false and the
            // method returns without asking for metadata.
            wait.WaitOne(TimeSpan.FromSeconds(2.0));

            if (upgradeFirmware)
            {
                this.LogDebug("Polling device for metadata");
                
                //to make app access metadata url
                _stateManager.SetStateValue((PropertyPath)"eyetracking.info.url", tracker.Uri);

                // Only command 4 with a non-empty payload updates states and releases the wait.
                // Any other callback leaves the wait to time out.
                ServiceChannelDataCallback callback = (command, data, size) =>
                {
                    if (command == 4)
                    {
                        if (size > 0)
                        {
                            UpdateStatesFromDeviceMetadata(data);
                            wait.Set();
                        }
                        return;
                    }
                };
                tracker.GetServiceChannelData(4, callback);

                // The same AutoResetEvent is reused here; the earlier signal was consumed by the
                // first WaitOne.
                if (!wait.WaitOne(2000))
                {
                    this.LogError("Could not get metadata from device");
                }
            }
        }

        /// <summary>
        /// Decodes the payload with the system default encoding and stores the platform type and
        /// firmware version. An empty firmware version is stored as "BOOTLOADER".
        /// </summary>
        private void UpdateStatesFromDeviceMetadata(byte[] bytes)
        {
            string meta = Encoding.Default.GetString(bytes);

            string key = "/hw/platformtype";
            string platfromType = ExtractMetadataValue(key, meta);
            this.LogInfo("-------  polled platform type: " + platfromType);
            _stateManager.SetStateValue((PropertyPath)"eyetracking.info.platformtype", platfromType);

            key = "/fw/t2serverversion";
            string firmwareVersion = ExtractMetadataValue(key, meta);
            if(firmwareVersion.IsEmpty())
                firmwareVersion = "BOOTLOADER";
            this.LogInfo("-------  polled fw version: " + firmwareVersion);
            _stateManager.SetStateValue((PropertyPath)"eyeTracking.info.firmwareversion", firmwareVersion);
        }

        /// <summary>
        /// Takes the last occurrence of key, splits the rest on '=' and newline, and returns the
        /// token after the key. Example: "/hw/platformtype=ABC\n/fw/x=1\n" splits into
        /// "/hw/platformtype", "ABC", "/fw/x", "1", "", so the result is "ABC". It returns "" when
        /// the key is missing or is directly followed by other characters, such as
        /// "/hw/platformtypeX=…".
        /// </summary>
        private string ExtractMetadataValue(string key, string metadata)
        {
            int index = metadata.LastIndexOf(key, StringComparison.Ordinal); 
            if (index == -1)
                return "";
            string[] tokens = metadata.Substring(index).Split(new char[]{'=','\n'});
            string value = "";
            if (tokens[0].Equals(key))
                if(tokens.Length > 1 && tokens[1] != null)
                    value = tokens[1];
            return value;
        }

        /// <summary>
        /// The thread runs the tracker's event loop until BreakEventLoop ends it. An
        /// EyeTrackerException thrown from the loop is swallowed, so the thread simply finishes and
        /// Join returns.
        /// </summary>
        private static Thread CreateAndRunEventLoopThread(IEyeTracker tracker)
        {
            var etThread = new Thread(() =>
            {
                try
                {
                    tracker.RunEventLoop();
                }
                catch (EyeTrackerException)
                {
                }
            });
            etThread.Start();
            return etThread;
        }

        /// <summary>
        /// Tracker errors raised while probing are only logged; the probe's own exception handling
        /// decides the outcome.
        /// </summary>
        private void OnEtError(object sender, EyeTrackerErrorEventArgs e)
        {
            this.LogError("---------------et failed error code: " + e.ErrorCode);
        }

        /// <summary>
        /// Only detaches the handlers attached in the constructor; the USB finder is started and
        /// stopped separately through Start and Stop.
        /// </summary>
        public void Dispose()
        {
            _usbTrackerFinder.TrackerRemoved -= OnTrackerRemoved;
            _usbTrackerFinder.TrackerFound -= OnTrackerFound;
            _deviceStatusManager.DeviceStateChanged -= OnDeviceStateChanged;
        }
    }

}
