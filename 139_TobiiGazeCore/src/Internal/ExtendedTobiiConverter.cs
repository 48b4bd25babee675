/*
 * Converts native video-data extension collections into lists of managed VideoDataExtension
 * objects. There is one overload pair for strobe data and one for plain video data, and each
 * element is converted by the matching single-item method.
 */
using System.Collections.Generic;
using static Tobii.Gaze.Core.Internal.ExtendedDataTypes;

namespace Tobii.Gaze.Core.Internal
{
    internal static class ExtendedTobiiConverter
    {
        public static IEnumerable<VideoDataExtension> ToVideoDataExtensions(InternalVideoStrobeDataExtensions g)
        {
            // The list is pre-sized to ActualSize, and only the first ActualSize entries of
            // Extensions are read. With an ActualSize of 0 the result is an empty list, not null.
            var videoDataExtensions = new List<VideoDataExtension>((int)g.ActualSize);
            for (uint i = 0; i < g.ActualSize; i++)
            {
                videoDataExtensions.Add(ToVideoDataExtension(g.Extensions[i]));
            }
            return videoDataExtensions;
        }

        /// <summary>
        /// Same conversion as the strobe overload, applied to the plain video extension collection.
        /// </summary>
        public static IEnumerable<VideoDataExtension> ToVideoDataExtensions(InternalVideoDataExtensions g)
        {
            var videoDataExtensions = new List<VideoDataExtension>((int)g.ActualSize);
            for (uint i = 0; i < g.ActualSize; i++)
            {
                videoDataExtensions.Add(ToVideoDataExtension(g.Extensions[i]));
            }
            return videoDataExtensions;
        }

        /// <summary>
        /// Each single-item overload hands the native struct to the VideoDataExtension constructor
        /// that accepts that struct type.
        /// </summary>
        public static VideoDataExtension ToVideoDataExtension(InternalVideoStrobeDataExtension g)
        {
            return new VideoDataExtension(g);
        }

        public static VideoDataExtension ToVideoDataExtension(InternalVideoDataExtension g)
        {
            return new VideoDataExtension(g);
        }
    }
}
