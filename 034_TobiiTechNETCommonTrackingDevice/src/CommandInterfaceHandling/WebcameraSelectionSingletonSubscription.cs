/*
 * Provides webcam selection as one shared subscription over the devices object handed to the base
 * class. Subscribe creates a wrapper bound to this instance and registers it through the base. The
 * wrapper forwards its calls back here, so every caller lists and selects through the same device.
 */
using System;
using System.Collections.Generic;
using Tobii.Experience.Streaming.DeviceAdapter;
using Tobii.Experience.Streaming.DeviceAdapter.Camera;
using Tobii.Experience.Streaming.DeviceAdapter.Device;
using Tobii.Experience.Streaming.DeviceAdapter.Devices;
using Tobii.Tech.NETCommon.TrackingDevice.API.CustomStream;

namespace Tobii.Tech.NETCommon.TrackingDevice.CommandInterfaceHandling
{
    internal class WebcameraSelectionSingletonSubscription : CommandInterfaceSingletonSubscriptionBase, IWebcameraSelectionSingletonSubscription
    {
        /// <inheritdoc />
        public override CommandInterfaceType Type => CommandInterfaceType.WebcameraSelection;

        public WebcameraSelectionSingletonSubscription(IDevices devices)
            : base(devices)
        {
        }

        protected override bool TrySubscribe(IDisposable candidateSubscription)
        {
            return base.TrySubscribe(candidateSubscription);
        }

        public IWebcameraSelectionSubscription Subscribe()
        {
            var subscription = new WebcameraSelectionSubscription(this);
            // If the base refuses to register the wrapper, the wrapper is dropped and the caller
            // gets null, so callers must check the result.
            return TrySubscribe(subscription) ? subscription : null;
        }

        /// <inheritdoc />
        public bool SetWebcamera(string devicePath)
        {
            return Devices.Device.SelectCamera(devicePath);
        }

        /// <inheritdoc />
        public bool TryEnumerate(out IEnumerable<Camera> webcamerasOut, TimeSpan? timeout = null)
        {
            // On false, callers should not rely on the contents of webcamerasOut.
            // A timeout gives false; no timeout waits for the enumeration.
            var enumeration = Devices.Device.EnumerateCameras();
            // A null timeout becomes an infinite wait. For example, a 2-second timeout on an
            // enumeration that takes 3 seconds returns false, and so does a finished enumeration
            // whose result is null.
            if (!enumeration.Wait(timeout ?? System.Threading.Timeout.InfiniteTimeSpan) || enumeration.Result == null)
            {
                webcamerasOut = null;
                return false;
            }

            // OfType skips elements, including nulls, that are not Camera instances, and it runs
            // lazily each time the caller iterates.
            webcamerasOut = System.Linq.Enumerable.OfType<Camera>(enumeration.Result);
            return true;
        }
    }
}
