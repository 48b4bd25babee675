/*
 * Shared, device-level calibration controller that clients reach through CalibrationSubscription
 * handles registered by Subscribe. Every calibration command forwards to the current device's
 * calibration interface while IsSubscribed is true; otherwise it returns DeviceNotSubscribed.
 * Subscription is refused when there is no device or the device lacks the calibration capability.
 * The base class supplies registration, handle counting and re-subscription after a device change.
 * This class adds the capability check and the command pass-throughs.
 */
using System;
using Tobii.Experience.Streaming.DeviceAdapter;
using Tobii.Experience.Streaming.DeviceAdapter.Capability;
using Tobii.Experience.Streaming.DeviceAdapter.Devices;
using Tobii.Experience.Streaming.DeviceAdapter.TrackedEyes;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.TrackingDevice.API.Calibration;

namespace Tobii.Tech.NETCommon.TrackingDevice.CommandInterfaceHandling
{
    internal class CalibrationSingletonSubscription : CommandInterfaceSingletonSubscriptionBase, ICalibrationSingletonSubscription
    {
        public override CommandInterfaceType Type => CommandInterfaceType.Calibration;

        public CalibrationSingletonSubscription(IDevices devices) : base(devices)
        {
        }

        /// <summary>
        /// Runs before the base registration. With no current device, or a device without
        /// calibration capability, the candidate is not added and IsSubscribed is left as it was,
        /// so Subscribe returns null.
        /// </summary>
        protected override bool TrySubscribe(IDisposable candidateSubscription)
        {
            if (Devices.Device == null || !Devices.Device.Capabilities.HasCapability(DeviceCapability.Calibration))
            {
                return false;
            }

            return base.TrySubscribe(candidateSubscription);
        }

        /// <summary>
        /// The handle is created first because its constructor needs this instance for its later
        /// Unsubscribe. If registration fails, the handle is dropped and null is returned, so
        /// callers must check for null.
        /// </summary>
        public ICalibrationSubscription Subscribe()
        {
            var calibrationSubscription = new CalibrationSubscription(this);
            if (!TrySubscribe(calibrationSubscription))
            {
                return null;
            }

            return calibrationSubscription;
        }

        /// <summary>
        /// Each command below follows the same pattern. Without an active subscription it returns
        /// DeviceNotSubscribed without touching the device; otherwise it passes the device's result
        /// code through unchanged.
        /// </summary>
        public ResultCode AddCalibrationPoint(Vector2 point2D)
        {
            if (!IsSubscribed)
            {
                return ResultCode.DeviceNotSubscribed;
            }

            return Devices.Device.Calibration.CalibrationCollectData(point2D);
        }

        public ResultCode Start()
        {
            if (!IsSubscribed)
            {
                return ResultCode.DeviceNotSubscribed;
            }

            // Calibration always starts for both eyes; no per-eye choice is offered here.
            return Devices.Device.Calibration.CalibrationStart(TrackedEyes.Both);
        }

        public ResultCode Stop()
        {
            if (!IsSubscribed)
            {
                return ResultCode.DeviceNotSubscribed;
            }

            return Devices.Device.Calibration.CalibrationStop();
        }

        public ResultCode Clear()
        {
            if (!IsSubscribed)
            {
                return ResultCode.DeviceNotSubscribed;
            }

            return Devices.Device.Calibration.CalibrationClear();
        }

        public ResultCode Compute()
        {
            if (!IsSubscribed)
            {
                return ResultCode.DeviceNotSubscribed;
            }

            return Devices.Device.Calibration.CalibrationComputeAndApply();
        }

        /// <summary>
        /// On DeviceNotSubscribed the out array is set to null, so callers must check the result
        /// code before reading it.
        /// </summary>
        public ResultCode GetCalibration(out byte[] calibration)
        {
            if (!IsSubscribed)
            {
                calibration = null;
                return ResultCode.DeviceNotSubscribed;
            }

            return Devices.Device.Calibration.CalibrationRetrieve(out calibration);
        }

        public ResultCode SetCalibration(byte[] calibration)
        {
            if (!IsSubscribed)
            {
                return ResultCode.DeviceNotSubscribed;
            }

            return Devices.Device.Calibration.CalibrationApply(calibration);
        }

        public ResultCode RemoveCalibrationPoint(Vector2 point2D)
        {
            if (!IsSubscribed)
            {
                return ResultCode.DeviceNotSubscribed;
            }

            return Devices.Device.Calibration.CalibrationDiscardData(point2D);
        }

        public ResultCode GetCurrentStimulusPoints(
            out Tobii.Experience.Streaming.DeviceAdapter.Calibration.ICalibrationStimulusPoints calibrationStimulusPointsResult)
        {
            if (!IsSubscribed)
            {
                calibrationStimulusPointsResult = null;
                return ResultCode.DeviceNotSubscribed;
            }

            return Devices.Device.Calibration.CalibrationGetStimulusPoints(out calibrationStimulusPointsResult);
        }

        /// <summary>
        /// Hands the given calibration bytes to the device to parse into points. The out value is
        /// null when not subscribed.
        /// </summary>
        public ResultCode GetCalibrationPoints(
            byte[] calibration,
            out Tobii.Experience.Streaming.DeviceAdapter.Calibration.ICalibrationPoints calibrationPointsResult)
        {
            if (!IsSubscribed)
            {
                calibrationPointsResult = null;
                return ResultCode.DeviceNotSubscribed;
            }

            return Devices.Device.Calibration.CalibrationParse(calibration, out calibrationPointsResult);
        }
    }
}
