using System.Collections.Generic;
using System.Text;
using Tobii.Configuration.Common.EyeTrackerConnection;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Config;

namespace Tobii.Configuration.Common.Calibration
{
    /// <summary>
    /// Calibration configuration, initial data needed to start the calibration process.
    /// </summary>
    public class CalibrationConfiguration
    {
        /// <summary>
        /// Create a default instance of CalibrationConfiguration, all properties have their default values.
        /// </summary>
        public CalibrationConfiguration()
        {
        }

        /// <summary>
        /// Create a CalibrationConfiguration. All parameters must be set, none can be null.
        /// </summary>
        /// <param name="eyeTrackerUrl">Eye tracker URL</param>
        /// <param name="eyeTrackerIntegrationType">Eye tracker configuration type</param>
        /// <param name="displaySize">Calibration size in mm</param>
        /// <param name="screenBoundsPixels">Calibration screen bounds in pixels</param>
        /// <param name="profileName">Calibration profile name</param>
        /// <param name="trackedEyes">Eyes to track/calibrate</param>
        /// <param name="profiles">List of available profiles</param>
        /// <param name="eyeTrackerGeneration">Eye tracker generation</param>
        public CalibrationConfiguration(EyeTrackerUrl eyeTrackerUrl, EyeTrackerIntegrationType eyeTrackerIntegrationType,
            Size displaySize, Rectangle screenBoundsPixels, string profileName, TrackedEyes trackedEyes, IEnumerable<string> profiles, string eyeTrackerGeneration)
        {
            EyeTrackerUrl = eyeTrackerUrl;
            EyeTrackerIntegrationType = eyeTrackerIntegrationType;
            DisplaySize = displaySize;
            ScreenBoundsPixels = screenBoundsPixels;
            ProfileName = profileName;
            TrackedEyes = trackedEyes;
            Profiles = profiles;
            EyeTrackerGeneration = eyeTrackerGeneration;
        }

        /// <summary>
        /// EyeTrackerUrl, used to create eyetracker connection
        /// </summary>
        public EyeTrackerUrl EyeTrackerUrl { get; }

        /// <summary>
        /// The actual screen bounds of where the eye tracker is mounted
        /// </summary>
        public Rectangle ScreenBoundsPixels { get; }

        /// <summary>
        /// The integration type of the configuration
        /// </summary>
        public EyeTrackerIntegrationType EyeTrackerIntegrationType { get; }

        /// <summary>
        /// The calibration display size in mm
        /// </summary>
        public Size DisplaySize { get; }

        /// <summary>
        /// The eye tracker generation
        /// </summary>
        public string EyeTrackerGeneration { get; }

        /// <summary>
        /// The user configuration profile name
        /// </summary>
        public string ProfileName { get; }

        /// <summary>
        /// Track only one eye or track both eyes
        /// </summary>
        public TrackedEyes TrackedEyes { get; }

        /// <summary>
        /// The available configuration profiles
        /// </summary>
        public IEnumerable<string> Profiles { get; }

        /// <summary>
        /// The output begins with the type name from base.ToString, followed straight by the first
        /// field. Profile name, tracked eyes and the profile list are left out.
        /// </summary>
        public override string ToString()
        {
            StringBuilder toString = new StringBuilder();
            toString.Append(base.ToString());
            toString.AppendLine($"EyeTrackerUrl:  {EyeTrackerUrl}");
            toString.AppendLine($"ScreenBoundsPixels:  {ScreenBoundsPixels}");
            toString.AppendLine("DisplaySize:  " + DisplaySize.ToString());
            toString.AppendLine($"EyeTrackerIntegrationType:  {EyeTrackerIntegrationType}");
            toString.AppendLine("EyeTrackerGeneration:  " + EyeTrackerGeneration);
            return toString.ToString();
        }
    }    
}
