/*
 * Converts raw gaze data to and from a behavior property bag. Create writes the eye configurations
 * as fixed strings, the per-eye info as nested bags, and the timestamps. The getters read those
 * same keys back from Data, and the two static converters turn the strings back into
 * EyeConfiguration values. Writing and reading must use the same key and string names, or values
 * fall back to None.
 */
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.EyeTracking;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Framework;
using Tobii.EyeX.Common.PropertyBag;

namespace Tobii.EyeX.Foundation
{
    public class RawGazeDataBehavior : Behavior
    {
        public static RawGazeDataBehavior Create(double timestamp, EyeInfoData eyeInfoData)
        {
            // Each configuration maps to a prefixed string; any value other than Both, Left or
            // Right becomes the None string.
            var configuredEyesWithGaze =
            eyeInfoData.ConfiguredEyesWithGaze == EyeConfiguration.Both ? "ConfiguredEyesWithGazeBoth" :
            eyeInfoData.ConfiguredEyesWithGaze == EyeConfiguration.Left ? "ConfiguredEyesWithGazeLeft" :
            eyeInfoData.ConfiguredEyesWithGaze == EyeConfiguration.Right ? "ConfiguredEyesWithGazeRight" :
            "ConfiguredEyesWithGazeNone";

            var detectedEyes =
            eyeInfoData.DetectedEyes == EyeConfiguration.Both ? "DetectedEyesBoth" :
            eyeInfoData.DetectedEyes == EyeConfiguration.Left ? "DetectedEyesLeft" :
            eyeInfoData.DetectedEyes == EyeConfiguration.Right ? "DetectedEyesRight" :
            "DetectedEyesNone";

            var builder = new PropertyBagBuilder();
            {
                builder.Add("BehaviorType", BehaviorType.RawGaze);
                // The caller's timestamp goes on the root while eyeInfoData.Timestamp is stored
                // inside Data, so both are kept.
                builder.Add("Timestamp", timestamp);
                {
					var dataBuilder = new PropertyBagBuilder();
					dataBuilder.Add("ConfiguredEyesWithGaze", configuredEyesWithGaze);
					dataBuilder.Add("DetectedEyes", detectedEyes);
                    // Eye info is flattened with all three flags false, unlike the true first flag
                    // used for eye positions.
                    dataBuilder.Add("Left", eyeInfoData.Left.ToPropertyBag(false, false, false));
                    dataBuilder.Add("Right", eyeInfoData.Right.ToPropertyBag(false, false, false));
                    dataBuilder.Add("Timestamp", eyeInfoData.Timestamp);

                    builder.Add("Data", dataBuilder.Build());
                }
            }
            return InteractionObjectFactory.CreateObject<RawGazeDataBehavior>(builder.Build());
        }

        /// <summary>
        /// The empty form sets only BehaviorType, so it has no Left, Right or eye configuration
        /// entries for the getters to read.
        /// </summary>
        public static RawGazeDataBehavior Create()
        {
            var builder = new PropertyBagBuilder();
            builder.Add("BehaviorType", BehaviorType.RawGaze);

            return InteractionObjectFactory.CreateObject<RawGazeDataBehavior>(builder.Build());
        }

        public EyeInfo GetLeftEyeInfo()
        {
			// Reads the nested bag stored under Left and rebuilds an EyeInfo from it, the
			// counterpart of the ToPropertyBag call in Create.
			var rawEyeData = Data.GetValue<IPropertyBag>("Left");
			return EyeInfo.FromPropertyBag(rawEyeData);
        }

        public EyeInfo GetRightEyeInfo()
        {
			var rawEyeData = Data.GetValue<IPropertyBag>("Right");
			return EyeInfo.FromPropertyBag(rawEyeData);
        }

        public EyeConfiguration GetTrackedEyes()
        {
            return TrackedEyesToEyeConfiguration(Data.GetValue<string>("ConfiguredEyesWithGaze"));
        }

        public EyeConfiguration GetDetectedEyes()
        {
            return DetectedEyesToEyeConfiguration(Data.GetValue<string>("DetectedEyes"));
        }

        /// <summary>
        /// Reverses the string mapping from Create: "ConfiguredEyesWithGazeLeft" gives Left, and
        /// any unknown string, null included, gives None.
        /// </summary>
        public static EyeConfiguration TrackedEyesToEyeConfiguration(string trackedEyes)
        {
            return
				trackedEyes == "ConfiguredEyesWithGazeBoth" ? EyeConfiguration.Both :
				trackedEyes == "ConfiguredEyesWithGazeLeft" ? EyeConfiguration.Left :
				trackedEyes == "ConfiguredEyesWithGazeRight" ? EyeConfiguration.Right :
                EyeConfiguration.None;
        }

        public static EyeConfiguration DetectedEyesToEyeConfiguration(string detectedEyes)
        {
            return
                detectedEyes == "DetectedEyesBoth" ? EyeConfiguration.Both :
                detectedEyes == "DetectedEyesLeft" ? EyeConfiguration.Left :
                detectedEyes == "DetectedEyesRight" ? EyeConfiguration.Right :
                EyeConfiguration.None;
        }
    }
}
