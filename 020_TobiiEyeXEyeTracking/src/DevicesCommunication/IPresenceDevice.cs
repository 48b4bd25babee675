/*
 * Contract for an eye tracker connection that reports user presence and device notifications
 * through events and pumps its callbacks on the caller's thread.
 */
using System;
using System.Management;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Common.Usb;
using Tobii.EyeX.Config;
using Tobii.StreamEngine;
using Tobii.StreamEngine.Net;
using StreamEngineNet = Tobii.StreamEngine.Net;

namespace Tobii.EyeX.EyeTracking.DevicesCommunication
{
    public interface IPresenceDevice : IDisposable
    {
		StreamEngineNet.IEyeTracker Device { get; }
        event EventHandler<RawPresenceData> PresenceData;
        event EventHandler<tobii_notification_t> NotificationData;
        bool IsXConfigWritable { get; }
        EyeTrackerIntegrationType IntegrationType { get; }
        EyeXInternalErrorCode Connect();
		EyeXInternalErrorCode StartTracking();
		EyeXInternalErrorCode StopTracking();
        /// <summary>
        /// Blocks until BreakEventLoop is called or callback processing fails; Connect must have
        /// succeeded first.
        /// </summary>
        void RunEventLoop();
        void BreakEventLoop();

        void ActivatePowerSave();
        void DeactivatePowerSave();
    }
}
