/*
 * Exposes device calibration operations by forwarding each call, with its arguments and out
 * parameters, to the Stream Engine wrapper and returning the wrapper's ResultCode unchanged. The
 * class keeps no calibration state of its own. Starting, collecting or discarding points,
 * computing, retrieving, parsing, applying and clearing all act on whatever the wrapper manages.
 * Any order those steps need is left to the wrapper and its callers.
 */
using Tobii.Experience.Streaming.DeviceAdapter.Calibration;
using Tobii.Experience.Streaming.DeviceAdapter.TrackedEyes;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Experience.Streaming.DeviceAdapter.Device
{
    internal class ConfigurableCalibration : IConfigurableCalibration
    {
        /// <summary>
        /// The only dependency, and every method goes through it, so a null wrapper makes every
        /// call throw.
        /// </summary>
        private readonly IStreamEngineWrapper _streamEngineWrapper;

        public ConfigurableCalibration(IStreamEngineWrapper streamEngineWrapper)
        {
            _streamEngineWrapper = streamEngineWrapper;
        }

        public ResultCode CalibrationApply(byte[] calibration)
        {
            return _streamEngineWrapper.CalibrationApply(calibration);
        }

        public ResultCode CalibrationClear()
        {
            return _streamEngineWrapper.CalibrationClear();
        }

        public ResultCode CalibrationCollectData(Vector2 point2D)
        {
            return _streamEngineWrapper.CalibrationCollectData(point2D);
        }

        public ResultCode CalibrationComputeAndApply()
        {
            return _streamEngineWrapper.CalibrationComputeAndApply();
        }

        public ResultCode CalibrationDiscardData(Vector2 point2D)
        {
            return _streamEngineWrapper.CalibrationDiscardData(point2D);
        }

        public ResultCode CalibrationGetStimulusPoints(out ICalibrationStimulusPoints stimulusPoints)
        {
            return _streamEngineWrapper.CalibrationGetStimulusPoints(out stimulusPoints);
        }

        /// <summary>
        /// Both the result code and the parsed points come from the wrapper; this method adds no
        /// checks on the byte array.
        /// </summary>
        public ResultCode CalibrationParse(byte[] calibration, out ICalibrationPoints calibrationPointsResult)
        {
            return _streamEngineWrapper.CalibrationParse(calibration, out calibrationPointsResult);
        }

        public ResultCode CalibrationRetrieve(out byte[] calibration)
        {
            return _streamEngineWrapper.CalibrationRetrieve(out calibration);
        }

        public ResultCode CalibrationStart(TrackedEyes.TrackedEyes eyes)
        {
            return _streamEngineWrapper.CalibrationStart(eyes);
        }

        public ResultCode CalibrationStop()
        {
            return _streamEngineWrapper.CalibrationStop();
        }
    }
}
