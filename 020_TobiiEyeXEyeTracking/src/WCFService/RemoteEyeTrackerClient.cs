/*
 * Client-side proxy for the remote eye tracker service over a duplex WCF channel. The
 * InstanceContext passed to each constructor wraps the callback object that receives the service's
 * reports, and the constructors differ only in how the endpoint and binding are found. Every
 * interface method forwards unchanged to Channel, so the service's call order applies, starting
 * with CreateEyeTracker.
 */
using System;
using System.ServiceModel;

namespace Tobii.EyeX.EyeTracking.WCFService
{
    internal class RemoteEyeTrackerClient : DuplexClientBase<IRemoteEyeTracker>, IRemoteEyeTracker
    {
        internal RemoteEyeTrackerClient(InstanceContext callbackInstance) : base(callbackInstance) { }
        internal RemoteEyeTrackerClient(InstanceContext callbackInstance, string endpointConfigurationName) : base(callbackInstance, endpointConfigurationName) { }
        internal RemoteEyeTrackerClient(InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) : base(callbackInstance, endpointConfigurationName, remoteAddress) { }
        internal RemoteEyeTrackerClient(InstanceContext callbackInstance, string endpointConfigurationName, EndpointAddress remoteAddress) : base(callbackInstance, endpointConfigurationName, remoteAddress) { }
        internal RemoteEyeTrackerClient(InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) : base(callbackInstance, binding, remoteAddress) { }

        public void CreateEyeTracker(Uri eyeTrackerUrl)
        {
            // A null URL makes the service pick the first listed eye tracker.
            Channel.CreateEyeTracker(eyeTrackerUrl);
        }

        public void BeginDeviceEventLoop()
        {
            Channel.BeginDeviceEventLoop();
        }

        /// <summary>
        /// Connect also sends a ReportDeviceInfo callback to the callback instance before it
        /// returns, when the service has a callback channel.
        /// </summary>
        public EyeXInternalErrorCode Connect()
        {
            return Channel.Connect();
        }

        public EyeXInternalErrorCode StartTracking()
        {
            return Channel.StartTracking();
        }

        public EyeXInternalErrorCode StopTracking()
        {
            return Channel.StopTracking();
        }

        public void Disconnect()
        {
            Channel.Disconnect();
        }

        public void EndDeviceEventLoop()
        {
            Channel.EndDeviceEventLoop();
        }

        public void Dispose()
        {
            Channel.Dispose();
        }
    }
}
