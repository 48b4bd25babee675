/*
 * Carries a VideoData frame and an optional sequence of extensions for the video-data event. Both
 * values are set once at construction.
 */
using System;
using System.Collections.Generic;

namespace Tobii.Gaze.Core.Internal
{
    /// <summary>
    /// Arguments for the VideoData event.
    /// </summary>
    public sealed class VideoDataEventArgs : EventArgs
    {
        /// <summary>
        /// The single-argument form passes null for the extensions, so consumers see null rather
        /// than an empty sequence.
        /// </summary>
        public VideoDataEventArgs(VideoData videoData) : this(videoData, null)
        {
        }

        public VideoDataEventArgs(VideoData videoData, IEnumerable<VideoDataExtension> videoDataExtensions)
        {
            VideoData = videoData;
            VideoDataExtensions = videoDataExtensions;
        }

        public VideoData VideoData { get; private set; }

        /// <summary>
        /// This is null when the frame came without extensions, so a reader must check it before
        /// enumerating.
        /// </summary>
        public IEnumerable<VideoDataExtension> VideoDataExtensions { get; private set; }
    }
}
