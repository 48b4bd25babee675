/*
 * Receives the service's callbacks on the client side. Device info reports are turned into an
 * EyeTrackerInfo and handed to the setter supplied at construction, and error codes are logged as
 * warnings. It also keeps a transformation matrix, with helpers that apply it to points and that
 * combine the configured tracked eyes with the eyes actually seen.
 */
using System;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Config;
using Tobii.Experience.Logging.Abstractions;
using Tobii.StreamEngine;

namespace Tobii.EyeX.EyeTracking.WCFService
{
    /// <summary>
    /// This class is used to setup data coming from a WCFEyeTracker and appropriately forward it to EyeX.
    /// </summary>
    internal class RemoteEyeTrackerCallbackHandler: IRemoteEyeTrackerCallback
    {
        /// <summary>
        /// Multiplying a microsecond count by this factor gives milliseconds; for example, 2500 µs
        /// times 0.001 is 2.5 ms.
        /// </summary>
        private const double MilliSecondsPerMicroSecond = 0.001;
        private const long MinimumGazeDataTimestampOffsetMicroSecs = 100;
        private const int LeftEyeDetectedColumnId = 22;
        private const int RightEyeDetectedColumnId = 21;

        private readonly EventHandler<EyeDataEventArgs> _gazeDataReceiver;
        private readonly Func<TrackedEyes> _configuredTrackedEyes;
        private readonly Action<EyeTrackerInfo> _setEyeTrackerInfo;

        private Matrix _transformationMatrix;

        internal RemoteEyeTrackerCallbackHandler(EventHandler<EyeDataEventArgs> gazeDataReceiver, Func<TrackedEyes> configuredTrackedEyes, Action<EyeTrackerInfo> setEyeTrackerInfo)
        {
            _gazeDataReceiver = gazeDataReceiver;
            _configuredTrackedEyes = configuredTrackedEyes;
            _setEyeTrackerInfo = setEyeTrackerInfo;
        }

        public void ReportDeviceInfo(tobii_device_info_t deviceInfo)
        {
            // A default-valued struct carries no device data, so nothing is reported for it.
            if (!deviceInfo.Equals(default(tobii_device_info_t)))
            {
                _setEyeTrackerInfo.Invoke(new EyeTrackerInfo
                {
                    ModelName = deviceInfo.model.ToModelName(),
                    FirmwareVersion = deviceInfo.firmware_version.ToFirmwareVersion(),
                    EyeXControllerCoreVersion = deviceInfo.firmware_version.ToEyeXControllerVersion(),
                    SerialNumber = deviceInfo.serial_number,
                    Generation = deviceInfo.generation
                });
            }
        }

        public void ReportErrorCode(EyeXInternalErrorCode internalErrorCode)
        {
            this.LogWarning("Error with WCF eyetracker: " + internalErrorCode, null);
        }

        public void ReportGazeData(TransferableGazeData gazeData)
        {
        }

        /// <summary>
        /// Without tracking, the returned function maps every point to zero. With tracking, it
        /// reads _transformationMatrix at call time, so a later SetupTransformationMatrix also
        /// affects functions already created.
        /// </summary>
        private Func<Vector3, Vector3> CreateTransformFunction(bool hasTracking)
        {
            if (hasTracking)
            {
                return (vector3) =>
                {
                    return Transform(_transformationMatrix, vector3);
                };
            }
            else
            {
                return _ => Vector3.Zero;
            }

        }

        internal void SetupTransformationMatrix(Matrix transformationMatrix)
        {
            _transformationMatrix = transformationMatrix;
        }

        /// <summary>
        /// Treats the point as homogeneous (x, y, z, 1) and takes its dot product with each of the
        /// first three matrix columns, so each column's fourth component acts as a translation. For
        /// example, with Column1 = (1, 0, 0, 10), the point (1, 2, 3) gets x = 1 + 10 = 11.
        /// </summary>
        public static Vector3 Transform(Matrix transformationMatrix, Vector3 vector)
        {
            var v = new Vector4(vector, 1.0);
            var x = Vector4.Dot(transformationMatrix.Column1, v);
            var y = Vector4.Dot(transformationMatrix.Column2, v);
            var z = Vector4.Dot(transformationMatrix.Column3, v);

            return new Vector3(x,y,z);
        }

        /// <summary>
        /// Traced cases: configured None with actual None gives Both. Configured None or Left with
        /// actual None or Left gives Left, and configured None or Right with actual None or Right
        /// gives Right. Actual Both, a mismatch such as configured Left with actual Right, or any
        /// other configured value gives None.
        /// </summary>
        private EyeConfiguration GetAggregatedEyeConfiguration(EyeConfiguration actualConfiguration)
        {
            // Read once, so one evaluation applies one setting.
            var configuredTrackedEyes = _configuredTrackedEyes();

            if (configuredTrackedEyes == TrackedEyes.None && actualConfiguration == EyeConfiguration.None)
            {
                return EyeConfiguration.Both;
            }

            if (configuredTrackedEyes == TrackedEyes.None || configuredTrackedEyes == TrackedEyes.Left)
            {
                if (actualConfiguration == EyeConfiguration.None || actualConfiguration == EyeConfiguration.Left)
                {
                    return EyeConfiguration.Left;
                }
            }

            if (configuredTrackedEyes == TrackedEyes.None || configuredTrackedEyes == TrackedEyes.Right)
            {
                if (actualConfiguration == EyeConfiguration.None || actualConfiguration == EyeConfiguration.Right)
                {
                    return EyeConfiguration.Right;
                }
            }

            //
            // No Tracking (at all or only on other eye)
            //
            return EyeConfiguration.None;
        }
    }
}
