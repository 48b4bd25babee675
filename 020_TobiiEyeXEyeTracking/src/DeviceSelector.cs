/*
 * Listens for changes to a device enumerator's list of descriptors, picks one eye tracker from
 * each new list and raises DeviceUriAvailable with that device's Uri and stream types. Start, Stop
 * and Refresh pass straight through to the enumerator, and all selection runs inside
 * OnDeviceInfosChanged. A descriptor whose model contains "EtSimulator" wins outright. Failing
 * that, non-built-in devices are ranked by generation. With none of those, a built-in eyexlite
 * device is taken, and otherwise all devices are ranked by generation. An empty list raises the
 * event with a null Uri and null stream types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Common.Extensions;
using Tobii.Gaze.Core;

namespace Tobii.EyeX.EyeTracking
{
    internal class DeviceSelector : IDeviceSelector
    {
        private const string LoveLandModelId = "eyexlite";
        private const string Is4ModelId = "is4";
        private const string Is3ModelId = "is3";
        /// <summary>
        /// List order is preference order, so an is4 device beats an is3 one; eyexlite is not
        /// listed, so SelectByDeviceGeneration reaches it only through its first-descriptor
        /// fallback.
        /// </summary>
        private readonly List<string> _prioOrderList = new List<string> { Is4ModelId, Is3ModelId };

        private readonly IDeviceEnumerator _deviceEnumerator;

        public DeviceSelector(IDeviceEnumerator deviceEnumerator)
        {
            _deviceEnumerator = deviceEnumerator;
            // The constructor subscribes and Dispose unsubscribes. Until then the
            // enumerator keeps this selector reachable.
            _deviceEnumerator.DeviceInfosChanged += OnDeviceInfosChanged;
        }

        public event EventHandler<DeviceEventArgs> DeviceUriAvailable;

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
            _deviceEnumerator.Refresh();
        }

        /// <summary>
        /// Matches the generation by prefix after lowering it, so "IS4_Large" becomes "is4_large"
        /// and maps to "is4"; unrecognised generations map to string.Empty and match no entry of
        /// the priority list.
        /// </summary>
        private string DeviceInfoToPlatform(DeviceInfo info)
        {
            var generationString = info.Generation.ToLowerInvariant();

            if (generationString.StartsWith(LoveLandModelId))
            {
                return LoveLandModelId;
            }

            if (generationString.StartsWith(Is4ModelId))
            {
                return Is4ModelId;
            }

            if (generationString.StartsWith(Is3ModelId))
            {
                return Is3ModelId;
            }

            return string.Empty;
        }

        /// <summary>
        /// Walks the priority list and returns the first descriptor, in input order, whose platform
        /// equals the earliest matching entry; for [is3 A, is4 B, is4 C] the is4 pass finds B and
        /// stops before is3 is tried.
        /// </summary>
        private DeviceDescriptor SelectByDeviceGeneration(IEnumerable<DeviceDescriptor> descriptors)
        {
            var listPick = new DeviceDescriptor();

            var distinctDescriptors = descriptors.ToList();

            if (distinctDescriptors.IsEmpty())
            {
                this.LogDebug("");
            }

            foreach (var platform in _prioOrderList)
            {
                // Do a run for each known device generation and pick the first priority
                var deviceInfos = distinctDescriptors.Select(info => info).Where(info => DeviceInfoToPlatform(info.DeviceInfo).Equals(platform));
                var descriptorList = deviceInfos as DeviceDescriptor[] ?? deviceInfos.ToArray();
                if (!descriptorList.IsEmpty())
                {
                    listPick = descriptorList.First();
                    break;
                }
            }

            // When no priority entry matched, listPick is still the default descriptor, detected
            // by its null Uri or by equality with a fresh default, and the first descriptor is
            // used instead.
            if (listPick.Uri == null || listPick.Equals(new DeviceDescriptor()))
            {
                listPick = distinctDescriptors.First();
                this.LogDebug("SELECTOR Device not in priority list, picked first uri found: " + listPick);
            }

            return listPick;
        }

        private Tuple<Uri, IEnumerable<StreamTypeId>> SelectCorrectDevice(IEnumerable<DeviceDescriptor> deviceDescriptors)
        {
            // Reuses the incoming list when possible so the sequence is enumerated only once
            // across the loop and the queries below.
            var distinctDescriptors = deviceDescriptors as IList<DeviceDescriptor> ?? deviceDescriptors.ToList();

            foreach (var descriptor in distinctDescriptors)
            {
                var info = descriptor.DeviceInfo;
                // A simulator short-circuits all ranking; the Contains check is case-sensitive on
                // the model string.
                if (info.Model.Contains("EtSimulator"))
                {
                    var deviceUri = descriptor.Uri;
                    return Tuple.Create(deviceUri, descriptor.StreamTypeIds);
                }
            }

            // Despite its name, builtin holds the descriptors that are not built-in devices.
            var builtin = distinctDescriptors.Select(info => info).Where(info => !info.IsBuiltInDevice).ToList();
            Tuple<Uri, IEnumerable<StreamTypeId>> result;

            // We know we have an not built in device
            if (builtin.Any())
            {
                var device = SelectByDeviceGeneration(builtin);
                result = Tuple.Create(device.Uri, device.StreamTypeIds);
            }
            else
            {
                // Reaching here means every descriptor is built in, so this looks for a built-in
                // eyexlite device and takes the first one found.
                var loveLandDevices = distinctDescriptors.Select(info => info).Where(info => DeviceInfoToPlatform(info.DeviceInfo).Equals(LoveLandModelId));
                var typedDevices = loveLandDevices as DeviceDescriptor[] ?? loveLandDevices.ToArray();
                if (typedDevices.Any())
                {
                    result = Tuple.Create(typedDevices.First().Uri, typedDevices.First().StreamTypeIds);
                }
                else
                {
                    // With no eyexlite device, all built-in devices are ranked by generation,
                    // falling back to the first descriptor.
                    var device = SelectByDeviceGeneration(distinctDescriptors);
                    result = Tuple.Create(device.Uri, device.StreamTypeIds);
                }
            }

            return result;
        }

        private void OnDeviceInfosChanged(object sender, DeviceDescriptorsEventArgs deviceDescriptors)
        {
            // Materialised once because the list is iterated for logging, tested for emptiness and
            // then passed to selection.
            var descriptors = deviceDescriptors.DeviceDescriptors as IList<DeviceDescriptor> ?? deviceDescriptors.DeviceDescriptors.ToList();
            foreach (var deviceDescriptor in descriptors)
            {
                this.LogDebug("SELECTOR list, uri: " + deviceDescriptor.Uri + ", gen: " + deviceDescriptor.DeviceInfo.Generation +
                              ", builtin: " + deviceDescriptor.IsBuiltInDevice);
            }

            if (descriptors.IsEmpty())
            {
                // A null Uri tells subscribers that no device is currently available.
                DeviceUriAvailable.Raise(this, new DeviceEventArgs(null, null));
                return;
            }

            var uriPair = SelectCorrectDevice(descriptors);

            this.LogDebug("SELECTOR Selected URI: " + uriPair.Item1);
            this.LogDebug("SELECTOR Raising uri available event!");
            DeviceUriAvailable.Raise(this, new DeviceEventArgs(uriPair.Item1, uriPair.Item2));
        }

        /// <summary>
        /// Only detaches the handler; the enumerator itself is neither stopped nor disposed here.
        /// </summary>
        public void Dispose()
        {
            _deviceEnumerator.DeviceInfosChanged -= OnDeviceInfosChanged;
        }
    }

    /// <summary>
    /// Carries the selected device's Uri and stream types, both null when the enumerator reported
    /// no devices.
    /// </summary>
    public class DeviceEventArgs : EventArgs
    {
        public DeviceEventArgs(Uri uri, IEnumerable<StreamTypeId> streamTypeIds)
        {
            Uri = uri;
            StreamTypeIds = streamTypeIds;
        }

        public Uri Uri { get; set; }
        public IEnumerable<StreamTypeId> StreamTypeIds { get; set; }
    }

}
