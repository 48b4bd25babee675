/*
 * Command interface for calibration. Every operation reports its outcome as a ResultCode, and data
 * comes back through out parameters. A whole calibration moves in and out as a byte array through
 * GetCalibration and SetCalibration, and points are added or removed by their 2D position.
 */
using Tobii.Experience.Streaming.DeviceAdapter;
using Tobii.Experience.Streaming.DeviceAdapter.Calibration;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.TrackingDevice.CommandInterfaceHandling;

namespace Tobii.Tech.NETCommon.TrackingDevice.API.Calibration
{
    public interface ICalibrationSubscription : ICommandInterfaceSubscription
    {
        ResultCode Start();
        ResultCode Stop();
        ResultCode Clear();
        ResultCode Compute();
        ResultCode GetCalibration(out byte[] calibration);
        ResultCode SetCalibration(byte[] calibration);
        ResultCode AddCalibrationPoint(Vector2 point2D);
        ResultCode RemoveCalibrationPoint(Vector2 point2D);
        ResultCode GetCurrentStimulusPoints(out ICalibrationStimulusPoints calibrationStimulusPoints);
        /// <summary>
        /// Takes a calibration byte array, for example one returned by GetCalibration, and gives
        /// its points through the out parameter.
        /// </summary>
        ResultCode GetCalibrationPoints(byte[] calibration, out ICalibrationPoints calibrationPoints);
    }
}
