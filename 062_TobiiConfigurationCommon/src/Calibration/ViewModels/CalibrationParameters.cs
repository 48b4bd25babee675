/*
 * Bundles what a calibration run needs. Stimulus size, calibration type and target points are
 * fixed at construction. Tracker URL, tracked eyes, profile name and screen bounds are read from
 * the flow configuration on every access. A null configuration passed in therefore only fails
 * later, when one of those getters is called.
 */
using Tobii.Configuration.Common.EyeTrackerConnection;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.TrackingDevice.Config;

namespace Tobii.Configuration.Common.Calibration.ViewModels
{
    public class CalibrationParameters
    {
        private readonly CalibrationConfiguration _calibrationFlowConfiguration;
        private readonly Vector2[] _calibrationPoints;

        public CalibrationParameters(CalibrationConfiguration calibrationFlowConfiguration, double stimuliSize, CalibrationType calibrationType, Vector2[] calibrationPoints)
        {
            _calibrationFlowConfiguration = calibrationFlowConfiguration;
            _calibrationPoints = calibrationPoints;
            StimuliSize = stimuliSize;
            CalibrationType = calibrationType;
        }
        
        public EyeTrackerUrl EyeTrackerUrl
        {
            get { return _calibrationFlowConfiguration.EyeTrackerUrl; }
        }
        
        public double StimuliSize { get; private set; }

        public CalibrationType CalibrationType { get; private set; }

        public TrackedEyes TrackedEyes
        {
            get { return _calibrationFlowConfiguration.TrackedEyes; }
        }
        
        public string ProfileName
        {
            get { return _calibrationFlowConfiguration.ProfileName; }
        }

        /// <summary>
        /// Returns the configuration's pixel bounds, fetched anew on each call rather than stored
        /// here.
        /// </summary>
        public Rectangle ScreenBounds
        {
            get { return _calibrationFlowConfiguration.ScreenBoundsPixels; }
        }

        /// <summary>
        /// Hands back the same array reference given to the constructor, so element changes a
        /// caller makes are seen by every other holder of it.
        /// </summary>
        public Vector2[] GetCalibrationPoints()
        {
            return _calibrationPoints;
        }
    }
}
