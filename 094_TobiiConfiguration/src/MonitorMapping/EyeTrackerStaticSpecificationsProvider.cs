/*
 * Holds fixed lists of model names grouped by tracker family, two hard-coded specification sets
 * and total widths for multi-guide models. The static GetTotalWidth is called by the data loader
 * when a device reports its own geometry. GetSpecifications is the fallback that looks up a whole
 * specification by exact model name. EyeTrackerSpecification reads the same name lists to choose a
 * model to display, so adding a name to a list affects both uses.
 */
using System.Collections.Generic;
using Tobii.Configuration.Common.Utils;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Configuration.MonitorMapping
{
    public class EyeTrackerStaticSpecificationsProvider : IEyeTrackerSpecificationsProvider
    {
        /// <summary>
        /// Readonly protects only the reference; the lists themselves can still be modified through
        /// ICollection.
        /// </summary>
        public static readonly ICollection<string> G6LargeModelNames = new List<string>()
        {
            "IS4_Alpha_Large",
            "IS4_Large",
            "IS4_Large_Peripheral"
        };

        public static readonly ICollection<string> EyeTracker5ModelNames = new List<string>()
        {
            "IS5_Large_Eyetracker_5",
            "IS5_Large_Devkit_850",
            "IS5_Large_Devkit_940",
            "IS5_Large_Eyetracker_5L"
        };

        public static readonly ICollection<string> PCEye5ModelNames = new List<string>()
        {
            "IS5_Large_PC_Eye_5"
        };

        public static readonly ICollection<string> G6SmallModelNames = new List<string>()
        {
            "IS4_P2_Base",
            "IS4_Alpha_Base",
            "ISeries_Eyetracker",
            "IS4_Base",
            "IS4_Base_Evalkit",
            "IS4_Beta_Base",
            "201"
        };

        public static readonly ICollection<string> H5ModelNames = new List<string>()
        {
            "EyeX_Controller",
            "SteelSeries_Sentry",
            "PCEye_Explore"
        };

        public static readonly ICollection<string> EyeMobilePlusModelNames = new List<string>()
        {
            "IS4_Base_102"
        };

        public static readonly ICollection<string> PCEyePlusModelNames = new List<string>()
        {
            "IS4_Large_102"
        };

        public static readonly ICollection<string> PCEyeGoModelNames = new List<string>()
        {
            "PCEye_Go"
        };

        /// <summary>
        /// A one-guide layout in which the total width equals the 184 body width.
        /// </summary>
        public static readonly EyeTrackerSpecifications G5CloseSpecifications = new EyeTrackerSpecifications(
            NumberOfGuides.OneGuide,
            eyeTrackerWidth: 184,
            totalWidth: 184,
            mountingAngle: Angle.FromDegrees(20.0),
            internalOffset: new Vector3(0, 0, -14.73),
            externalOffset: new Vector3(0, -13.42, 2));

        /// <summary>
        /// A two-guide layout whose total width of 400 exceeds the 252 body.
        /// </summary>
        public static readonly EyeTrackerSpecifications G5LargeSpecifications = new EyeTrackerSpecifications(
            NumberOfGuides.TwoGuides,
            eyeTrackerWidth: 252,
            totalWidth: 400,
            mountingAngle: Angle.FromDegrees(20.0),
            internalOffset: new Vector3(0, 0, -14.73),
            externalOffset: new Vector3(0, -13.42, 2));

        /// <summary>
        /// Total widths returned by GetTotalWidth for multi-guide trackers of each family;
        /// H5TotalWidth is also the default for any unlisted name.
        /// </summary>
        private const double H5TotalWidth = 320;
        private const double G6LargeTotalWidth = 332;
        private const double PCEyePlusTotalWidth = 322;
        private const double EyeTracker5TotalWidth = 286;
        private const double PCEye5TrackerTotalWidth = 285;

        /// <summary>
        /// Several keys share one instance, so changing the settable MountingAngle or
        /// ExternalOffset on a returned object changes it for every model mapped to that instance.
        /// </summary>
        private static readonly Dictionary<string, EyeTrackerSpecifications> ModelSpecificationsDictionary =
            new Dictionary<string, EyeTrackerSpecifications>
            {
                { "REX_Dev_Laptop", G5CloseSpecifications },
                { "REX_Laptop", G5CloseSpecifications },
                { "X2-30_Compact", G5CloseSpecifications },
                { "X2-60_Compact", G5CloseSpecifications },

                { "REX_Dev_Desktop", G5LargeSpecifications },
                { "REX_Desktop", G5LargeSpecifications },
                { "X2-30_Wide", G5LargeSpecifications },
                { "X2-60_Wide", G5LargeSpecifications },

                { "PCEye_Go", G5CloseSpecifications },
                { "I-Series", G5CloseSpecifications }
            };

        /// <summary>
        /// One guide or unspecified returns the given width, and so do the small and mobile
        /// families; every other family gets its fixed constant. For example, "IS5_Large_PC_Eye_5"
        /// with two guides gives 285, and "IS4_Base" with two guides gives the width that was
        /// passed in.
        /// </summary>
        public static double GetTotalWidth(string modelName, NumberOfGuides numberOfGuides, double eyeTrackerWidth)
        {
            if (numberOfGuides == NumberOfGuides.Unspecified || numberOfGuides == NumberOfGuides.OneGuide)
            {
                return eyeTrackerWidth;
            }

            if (G6SmallModelNames.Contains(modelName) || EyeMobilePlusModelNames.Contains(modelName))
            {
                return eyeTrackerWidth;
            }

            if (G6LargeModelNames.Contains(modelName))
            {
                return G6LargeTotalWidth;
            }

            if (PCEyePlusModelNames.Contains(modelName))
            {
                return PCEyePlusTotalWidth;
            }

            if (EyeTracker5ModelNames.Contains(modelName))
            {
                return EyeTracker5TotalWidth;
            }

            if (PCEye5ModelNames.Contains(modelName))
            {
                return PCEye5TrackerTotalWidth;
            }

            // Reached by the H5 names and by any name found in no list.
            return H5TotalWidth;
        }

        public EyeTrackerSpecifications GetSpecifications(string eyeTrackerModelHint)
        {
            // Returning null here also keeps a null key away from TryGetValue, which would throw
            // for it.
            if (string.IsNullOrEmpty(eyeTrackerModelHint))
            {
                return null;
            }

            // Only names in the dictionary match; "PCEye_Go" gives G5CloseSpecifications, while G6
            // names such as "IS4_Large" give null and depend on device geometry.
            if (!ModelSpecificationsDictionary.TryGetValue(eyeTrackerModelHint, out var specifications))
            {
                return null;
            }

            return specifications;
        }
    }
}
