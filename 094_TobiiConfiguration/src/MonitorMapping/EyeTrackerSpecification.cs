/*
 * Maps a raw model name reported by a tracker to the EyeTrackerModel to display, checking the
 * static name lists in a fixed order, and supplies a fallback model for unknown names.
 */
using Tobii.Configuration.Common.Utils;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Configuration.MonitorMapping
{
    public static class EyeTrackerSpecification
    {
        /// <summary>
        /// List lookups are exact and case-sensitive, while Awareness is matched to the enum's name
        /// ignoring case; for example, "IS4_Base_102" gives EyeMobilePlus, "awareness" gives
        /// Awareness, and an unlisted name gives null, which callers can pass on to the fallback.
        /// </summary>
        public static EyeTrackerModel? EyeTrackerModelToDisplayForModelName(string modelName)
        {
            if (EyeTrackerStaticSpecificationsProvider.EyeTracker5ModelNames.Contains(modelName))
            {
                return EyeTrackerModel.EyeTracker5;
            }

            if (EyeTrackerStaticSpecificationsProvider.G6SmallModelNames.Contains(modelName))
            {
                return EyeTrackerModel.G6Small;
            }

            if (EyeTrackerStaticSpecificationsProvider.G6LargeModelNames.Contains(modelName))
            {
                return EyeTrackerModel.G6Large;
            }

            if (EyeTrackerStaticSpecificationsProvider.H5ModelNames.Contains(modelName))
            {
                return EyeTrackerModel.H5;
            }

            if (EyeTrackerStaticSpecificationsProvider.EyeMobilePlusModelNames.Contains(modelName))
            {
                return EyeTrackerModel.EyeMobilePlus;
            }
            if (EyeTrackerStaticSpecificationsProvider.PCEyePlusModelNames.Contains(modelName))
            {
                return EyeTrackerModel.PCEyePlus;
            }

            if (EyeTrackerStaticSpecificationsProvider.PCEyeGoModelNames.Contains(modelName))
            {
                return EyeTrackerModel.PCEyeGo;
            }

            if (EyeTrackerStaticSpecificationsProvider.PCEye5ModelNames.Contains(modelName))
            {
                return EyeTrackerModel.PCEye5;
            }
            if (EyeTrackerModel.Awareness.ToString().Equals(modelName, System.StringComparison.InvariantCultureIgnoreCase))
            {
                return EyeTrackerModel.Awareness;
            }

            return null;
        }

        /// <summary>
        /// True gives G6Small and false gives G6Large.
        /// </summary>
        public static EyeTrackerModel EyeTrackerModelToDisplayFallback(bool togglesOnSides)
        {
            return togglesOnSides ? EyeTrackerModel.G6Small : EyeTrackerModel.G6Large;
        }
    }
}
