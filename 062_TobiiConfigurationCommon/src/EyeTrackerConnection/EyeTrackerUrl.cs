/*
 * Wraps a Uri that identifies an eye tracker and compares instances by their original URL text.
 */
using System;

namespace Tobii.Configuration.Common.EyeTrackerConnection
{
    public class EyeTrackerUrl
    {
        private readonly Uri _uri;

        public EyeTrackerUrl(string url)
        {
            _uri = new Uri(url);
        }

        public EyeTrackerUrl(Uri uri)
        {
            _uri = uri;
        }

        public override string ToString()
        {
            return _uri.OriginalString;
        }

        public Uri ToUri()
        {
            return _uri;
        }

        /// <summary>
        /// Two nulls are equal and one null is not; otherwise Equals decides.
        /// </summary>
        public static bool operator ==(EyeTrackerUrl url1, EyeTrackerUrl url2)
        {
            if (ReferenceEquals(url1, url2)) return true;
            if (ReferenceEquals(url1, null) || ReferenceEquals(url2, null)) return false;

            return url2.Equals(url1);
        }

        public static bool operator !=(EyeTrackerUrl url1, EyeTrackerUrl url2)
        {
            return !(url1 == url2);
        }

        /// <summary>
        /// Equality is text-based: the ToString of both sides must match exactly, so an
        /// EyeTrackerUrl also equals a plain string with the same text, and a null comparand gives
        /// false.
        /// </summary>
        public override bool Equals(object comparand)
        {
            return ToString().Equals(comparand?.ToString());
        }

        public override int GetHashCode()
        {
            return _uri.GetHashCode();
        }
    }
}
