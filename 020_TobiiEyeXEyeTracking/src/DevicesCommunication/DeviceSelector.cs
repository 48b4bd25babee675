/*
 * Picks the preferred eye tracker each time the enumerator reports a new device list, and
 * announces its URL through DeviceUriAvailable. The constructor subscribes to the enumerator's
 * list-change event and registers a state notifier that re-runs enumeration after the firmware
 * upgrade manager signals readiness. Start, Stop and Refresh only forward to the enumerator. On
 * each change the list is sorted by precedence and logged, with digit runs in URLs masked. Its
 * first entry is then raised, or a null URL when the list is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Config;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;
using Tobii.EyeX.Framework.States.Helpers;
using Tobii.StreamEngine.Net;

namespace Tobii.EyeX.EyeTracking.DevicesCommunication
{
    internal class DeviceSelector: IDeviceSelector
    {
        /// <summary>
        /// Source of device lists; its DeviceInfosChanged event drives OnDeviceInfosChanged.
        /// </summary>
        private readonly IDeviceEnumerator _deviceEnumerator;
        /// <summary>
        /// Read during sorting to find the last connected tracker, and used to watch the firmware
        /// upgrade readiness signal.
        /// </summary>
        private readonly IStateManager _stateManager;
        private IStateComponentManager _stateComponentManager;

        /// <summary>
        /// Raised once per device-list change; Url is null when no device is left.
        /// </summary>
        public event EventHandler<DeviceEventArgs> DeviceUriAvailable;

        public DeviceSelector(IDeviceEnumerator deviceEnumerator, IStateManager stateManager)
        {
            _deviceEnumerator = deviceEnumerator;
            _deviceEnumerator.DeviceInfosChanged += this.OnDeviceInfosChanged;
            this._stateManager = stateManager;

            // The received value is ignored, so each time the notifier invokes this callback the
            // enumerator refreshes and a new device list follows.
            this._stateManager.CreateSimpleStateChangedNotifier<bool>("signal.firmwareupgrademgr.applicationready", (done) => 
            {
                this.LogDebug("DeviceSelector: GOT SIGNAL firmwareupgrademgr application ready");
                this._deviceEnumerator.Refresh();
            });
        }
        
        public void Start()
        {
            _deviceEnumerator.Start();
        }

        public void Stop()
        {
            _deviceEnumerator.Stop();
        }

        public void Refresh()
        {
            this._deviceEnumerator.Refresh();
        }

        /// <summary>
        /// Returns false when Model or Generation is null; the test itself reads Generation.
        /// </summary>
        public static bool IsLovelandDevice(DeviceInfo info)
        {
            if (info.Model == null || info.Generation == null)
                return false;

            // Despite the variable name, the lowercased Generation is tested, so a generation such
            // as "EyeXLite2" counts as Loveland, while Model only has to be non-null.
            var model = info.Generation.ToLowerInvariant();

            return model.StartsWith("eyexlite");
        }


        // Forces sorting of device list according to these rules:
        // 1. Put emulator first
        // 2. Put trackers with integration type not set to unknown before any tracker that has a 
        //    state that does not indicate an integration process has been started. This is done to 
        //    avoid selecting a tracker that's supposed to be fully configured when the application started 
        //    to be configured when the corresponding process is stared but has not yet set the integration type 
        //    in the state to something different than IntegrationType.Unknown.
        // 3. Put trackers not recognized as a Loveland tracker last
        private List<DeviceDescriptor> SortDevicesBasedOnPrecedence(List<DeviceDescriptor> deviceDescriptors)
        {
            // List.Sort is not stable, so devices the comparer rates equal (0) may end up in any
            // relative order. The comparer also applies a rule the header omits: after the
            // emulator and integration-type checks, the last connected tracker goes first, and
            // only then is Loveland considered.
            deviceDescriptors.Sort((a, b) =>
            {
                // Contains is ordinal and case-sensitive, so only the exact substring
                // "EtSimulator" in Model marks an emulator.
                var aIsEmulator = a.DeviceInfo.Model.Contains("EtSimulator");
                var bIsEmulator = b.DeviceInfo.Model.Contains("EtSimulator");
                if (aIsEmulator && !bIsEmulator)
                    return -1;
                if (!aIsEmulator && bIsEmulator)
                    return 1;

                // Only Config and Sdk count as set; every other integration type, unknown
                // included, ranks after them.
                var aHasIntegrationTypeSet = a.IntegrationType == EyeTrackerIntegrationType.IntegrationType_Config || a.IntegrationType == EyeTrackerIntegrationType.IntegrationType_Sdk;
                var bHasIntegrationTypeSet = b.IntegrationType == EyeTrackerIntegrationType.IntegrationType_Config || b.IntegrationType == EyeTrackerIntegrationType.IntegrationType_Sdk;
                if (aHasIntegrationTypeSet && !bHasIntegrationTypeSet)
                    return -1;
                if (!aHasIntegrationTypeSet && bHasIntegrationTypeSet)
                    return 1;


                MutablePropertyBag lastUri;
                string aTracker;
                // State is read on every comparison. When global.trackers.lastConnected holds a
                // url equal to one side's Url, that side sorts first; a is checked before b.
                if (this._stateManager.TryGetStateValue(out lastUri, "global.trackers.lastConnected"))
                {
                    aTracker = lastUri.GetValue<string>("url");

                    if (aTracker != null)
                    {
                        if (aTracker.Equals(a.Url))
                            return -1;
                        if (aTracker.Equals(b.Url))
                            return 1;
                    }
                }


                //Select Loveland if present
                var isLovelandA = IsLovelandDevice(a.DeviceInfo);
                var isLovelandB = IsLovelandDevice(b.DeviceInfo);

                // Reached only when all earlier rules tie; two Loveland or two non-Loveland
                // devices compare equal.
                if (isLovelandA && !isLovelandB)
                    return -1;

                if (!isLovelandA && isLovelandB)
                    return 1;

                return 0;
            });
            return deviceDescriptors;
        }

        /// <summary>
        /// Replaces each run of two or more digits with a single asterisk, so "a12b3c456" becomes
        /// "a*b3c*"; single digits stay, and null gives an empty string.
        /// </summary>
        private static string MaskUrl(string url)
        {
            if (url == null)
                return string.Empty;

            return System.Text.RegularExpressions.Regex.Replace(url, @"[0-9]{2,}", "*");
        }

        private void OnDeviceInfosChanged(object sender, DeviceDescriptorsEventArgs descriptorEventArgs)
        {
            // The list is sorted in place by the comparer above before anything is logged or
            // selected.
            var devicesLeft = this.SortDevicesBasedOnPrecedence(descriptorEventArgs.DeviceDescriptors.ToListNoCopy());

            if (devicesLeft.Any())
            {
                var traceMessage = new StringBuilder("SELECTOR Available devices in descending priority order:");

                // Priority numbers start at 1, which is the entry about to be chosen.
                for (int i = 0; i < devicesLeft.Count; i++)
                {
                    var deviceInfo = devicesLeft[i];
                    traceMessage.Append("\n   [Priority " + (i + 1) + "]: url='" + MaskUrl(deviceInfo.Url) + "', model=" + deviceInfo.DeviceInfo.Model + ", gen=" + deviceInfo.DeviceInfo.Generation);
                }
                this.LogInfo(traceMessage.ToString());

                // The first entry after sorting is the selection. A null Url is only logged
                // differently and is still raised like any other.
                var selectedDevice = devicesLeft.First();
                if (selectedDevice.Url != null)
                {
                    this.LogInfo("SELECTOR Selected device " + MaskUrl(selectedDevice.Url) + " as highest precedence.");
                }
                else
                {
                    this.LogInfo("SELECTOR Unable to select device with highest precedence. Since selected device URL is null");
                }

                this.LogDebug("SELECTOR Raising Url available event!");
                this.DeviceUriAvailable.Raise(this, new DeviceEventArgs(selectedDevice.Url, selectedDevice.StreamTypeIds));
            }
            else
            {
                // No more devices left.
                this.DeviceUriAvailable.Raise(this, new DeviceEventArgs(null, null));
            }
        }

        #region IDisposable

        /// <summary>
        /// Only detaches the list-change handler; stopping the enumerator is done through Stop.
        /// </summary>
        public void Dispose()
        {
            _deviceEnumerator.DeviceInfosChanged -= this.OnDeviceInfosChanged;
        }

        #endregion
    }

    /// <summary>
    /// Payload of DeviceUriAvailable: the chosen tracker's URL and stream types, both null when no
    /// device is available.
    /// </summary>
    public class DeviceEventArgs : EventArgs
    {
        public DeviceEventArgs(string url, IEnumerable<StreamTypeId> streamTypeIds)
        {
            this.Url = url;
            this.StreamTypeIds = streamTypeIds;
        }

        public string Url { get; set; }
        public IEnumerable<StreamTypeId> StreamTypeIds { get; set; }
    }
}
