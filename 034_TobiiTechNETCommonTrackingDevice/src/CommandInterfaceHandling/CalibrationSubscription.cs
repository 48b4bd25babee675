/*
 * Per-client calibration handle that forwards every command to the shared singleton subscription.
 * Disposing it, through its base class, unregisters it there. It keeps its own started flag, so
 * Start and Stop are tracked per handle and repeated calls return early without reaching the
 * device.
 */
using System;
using Tobii.Experience.Streaming.DeviceAdapter;
using Tobii.Experience.Streaming.DeviceAdapter.Calibration;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.TrackingDevice.API.Calibration;

namespace Tobii.Tech.NETCommon.TrackingDevice.CommandInterfaceHandling
{
    internal class CalibrationSubscription : CommandInterfaceSubscriptionBase, ICalibrationSubscription
    {
        /// <summary>
        /// Shared implementation, also passed to the base so that Dispose can unregister this
        /// handle.
        /// </summary>
        private readonly ICalibrationSingletonSubscription _subscriptionImplementation;

        public CommandInterfaceType Type => CommandInterfaceType.Calibration;

        /// <summary>
        /// Tracked per handle only: another handle on the same singleton can still start or stop
        /// the device calibration on its own.
        /// </summary>
        private bool _calibrationStarted = false;

        public CalibrationSubscription(ICalibrationSingletonSubscription subscriptionImplementation) : base(
            subscriptionImplementation)
        {
            _subscriptionImplementation = subscriptionImplementation;
        }

        public ResultCode AddCalibrationPoint(Vector2 point2D)
        {
            return _subscriptionImplementation.AddCalibrationPoint(point2D);
        }

        /// <summary>
        /// A second Start on this handle returns CalibrationAlreadyStarted locally. A
        /// CalibrationAlreadyStarted from the device also marks the handle as started, so a
        /// calibration begun by another handle can be stopped from this one. DeviceNotSubscribed
        /// and other failures leave the flag false.
        /// </summary>
        public ResultCode Start()
        {
            if (_calibrationStarted)
            {
                return ResultCode.CalibrationAlreadyStarted;
            }

            var resultCode = _subscriptionImplementation.Start();
            if (resultCode == ResultCode.Ok ||
                resultCode == ResultCode.CalibrationAlreadyStarted)
            {
                _calibrationStarted = true;
            }

            return resultCode;
        }

        /// <summary>
        /// Mirrors Start: a handle that was never started returns CalibrationAlreadyStopped without
        /// calling the device. The flag clears on Ok or on CalibrationAlreadyStopped.
        /// </summary>
        public ResultCode Stop()
        {
            if (!_calibrationStarted)
            {
                return ResultCode.CalibrationAlreadyStopped;
            }

            var resultCode = _subscriptionImplementation.Stop();
            if (resultCode == ResultCode.Ok ||
                resultCode == ResultCode.CalibrationAlreadyStopped)
            {
                _calibrationStarted = false;
            }

            return resultCode;
        }

        /// <summary>
        /// The remaining members pass straight through; the singleton's subscription check supplies
        /// DeviceNotSubscribed.
        /// </summary>
        public ResultCode Clear()
        {
            return _subscriptionImplementation.Clear();
        }

        public ResultCode Compute()
        {
            return _subscriptionImplementation.Compute();
        }

        public ResultCode GetCalibration(out byte[] calibration)
        {
            return _subscriptionImplementation.GetCalibration(out calibration);
        }

        public ResultCode SetCalibration(byte[] calibration)
        {
            return _subscriptionImplementation.SetCalibration(calibration);
        }

        public ResultCode RemoveCalibrationPoint(Vector2 point2D)
        {
            return _subscriptionImplementation.RemoveCalibrationPoint(point2D);
        }

        public ResultCode GetCurrentStimulusPoints(out ICalibrationStimulusPoints calibrationStimulusPoints)
        {
            return _subscriptionImplementation.GetCurrentStimulusPoints(out calibrationStimulusPoints);
        }

        public ResultCode GetCalibrationPoints(
            byte[] calibration,
            out Tobii.Experience.Streaming.DeviceAdapter.Calibration.ICalibrationPoints calibrationPoints)
        {
            return _subscriptionImplementation.GetCalibrationPoints(calibration, out calibrationPoints);
        }
    }
}
