/*
 * Acts as a per-caller handle for webcam selection. It keeps the shared singleton it was created
 * from and also passes that singleton to the base class. It forwards listing and selection to the
 * singleton unchanged, so every handle sees the same cameras and the same selection.
 */
using System;
using System.Collections.Generic;
using Tobii.Experience.Streaming.DeviceAdapter.Camera;
using Tobii.Tech.NETCommon.TrackingDevice.API.CustomStream;

namespace Tobii.Tech.NETCommon.TrackingDevice.CommandInterfaceHandling
{
    internal class WebcameraSelectionSubscription : CommandInterfaceSubscriptionBase, IWebcameraSelectionSubscription
    {
        private IWebcameraSelectionSingletonSubscription _subscriptionImplementation;
        /// <inheritdoc />
        public CommandInterfaceType Type => CommandInterfaceType.WebcameraSelection;

        public WebcameraSelectionSubscription(IWebcameraSelectionSingletonSubscription subscriptionImplementation)
            : base(subscriptionImplementation)
        {
            _subscriptionImplementation = subscriptionImplementation;
        }

        /// <inheritdoc />
        public bool TryEnumerate(out IEnumerable<Camera> webcamerasOut, TimeSpan? timeout = null)
        {
            // The return value and the out value both come straight from the singleton, so the out
            // value is null whenever this returns false.
            return _subscriptionImplementation.TryEnumerate(out webcamerasOut, timeout);
        }

        /// <inheritdoc />
        public bool SetWebcamera(string devicePath)
        {
            return _subscriptionImplementation.SetWebcamera(devicePath);
        }
    }
}
