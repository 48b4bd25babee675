/*
 * Holds one camera frame: timestamp, pixel format, dimensions and a managed copy of the pixel
 * bytes. It can be built from either a plain or a strobe native frame. Equality and hashing
 * compare the data array by reference, not by content.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using static Tobii.Gaze.Core.Internal.ExtendedDataTypes;

namespace Tobii.Gaze.Core.Internal
{
    /// <summary>
    /// This struct represents video data.
    /// </summary>
    public struct VideoData
    {
        private readonly long _timestamp;
        private readonly int _bitsPerPixel;
        private readonly int _width;
        private readonly int _height;
        private readonly byte[] _data;

        /// <summary>
        /// Calling `: this()` zero-initialises every field first, so _data is definitely assigned
        /// (null) even when no pixel bytes are copied.
        /// </summary>
        internal VideoData(InternalVideoData internalVideoData)
            : this()
        {
            // The native timestamp and dimension fields are cast to signed types here.
            _timestamp = (long)internalVideoData.Timestamp;
            _bitsPerPixel = (int)internalVideoData.BitsPerPixel;
            _width = (int)internalVideoData.Width;
            _height = (int)internalVideoData.Height;

            // When DataSize is 0, no array is allocated, _data stays null, and Data returns null
            // rather than an empty list.
            if (internalVideoData.DataSize > 0)
            {
                _data = new byte[internalVideoData.DataSize];
                // DataSize is cast to int for Marshal.Copy, and the copied length matches the
                // array just allocated.
                Marshal.Copy(internalVideoData.Data, _data, 0, (int) internalVideoData.DataSize);
            }
        }

        /// <summary>
        /// This constructor mirrors the plain-frame one for strobe frames, using the same
        /// null-on-empty rule for the data.
        /// </summary>
        internal VideoData(InternalVideoStrobeData internalVideoData)
            : this()
        {
            _timestamp = (long)internalVideoData.Timestamp;
            _bitsPerPixel = (int)internalVideoData.BitsPerPixel;
            _width = (int)internalVideoData.Width;
            _height = (int)internalVideoData.Height;

            if (internalVideoData.DataSize > 0)
            {
                _data = new byte[internalVideoData.DataSize];
                Marshal.Copy(internalVideoData.Data, _data, 0, (int) internalVideoData.DataSize);
            }
        }

        public long Timestamp
        {
            get { return _timestamp; }
        }

        public int BitsPerPixel
        {
            get { return _bitsPerPixel; }
        }

        public int Width
        {
            get { return _width; }
        }

        public int Height
        {
            get { return _height; }
        }

        /// <summary>
        /// The array itself is exposed as an IList&lt;byte&gt;. Its size is fixed, so Add and
        /// Remove throw NotSupportedException, while writing an element changes this frame's stored
        /// bytes.
        /// </summary>
        public IList<byte> Data
        {
            get { return _data; }
        }

        public static bool operator ==(VideoData videoData1, VideoData videoData2)
        {
            return videoData1.Equals(videoData2);
        }

        public static bool operator !=(VideoData videoData1, VideoData videoData2)
        {
            return !videoData1.Equals(videoData2);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is VideoData && Equals((VideoData)obj);
        }

        /// <summary>
        /// Data.Equals compares array references, not contents: two separately copied frames with
        /// identical pixels are unequal. Two null Data values compare equal.
        /// </summary>
        public bool Equals(VideoData other)
        {
            return Timestamp == other.Timestamp &&
                   BitsPerPixel == other.BitsPerPixel &&
                   Width.Equals(other.Width) &&
                   Height.Equals(other.Height) &&
                   object.Equals(Data, other.Data);
        }

        public override int GetHashCode()
        {
            // Hashes the timestamp and the array reference. A frame with no data (null _data)
            // contributes zero for the array.
            return _timestamp.GetHashCode() ^ (_data == null ? 0 : _data.GetHashCode());
        }
    }
}
