/*
 * Declares the contract for a webcam-selection subscription: list the available cameras within an
 * optional timeout, and choose one camera by its device path.
 */
using System;
using System.Collections.Generic;
using Tobii.Experience.Streaming.DeviceAdapter.Camera;
using Tobii.Tech.NETCommon.TrackingDevice.CommandInterfaceHandling;

namespace Tobii.Tech.NETCommon.TrackingDevice.API.CustomStream
{
    /// <summary>
    /// Represents subscription for webcamera as video feed
    /// </summary>
    public interface IWebcameraSelectionSubscription : ICommandInterfaceSubscription
    {
        bool TryEnumerate(out IEnumerable<Camera> webcamerasOut, TimeSpan? timeout = null);
        bool SetWebcamera(string devicePath);
    }
    public class WebcameraChangeData
    {

    }
}
