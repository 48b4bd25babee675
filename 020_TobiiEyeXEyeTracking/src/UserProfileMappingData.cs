/*
 * Gives profile-to-monitor mapping records value equality. Two instances are equal when their URI,
 * tracking space id, profile name, tracked eyes and calibration all match. The hash code is built
 * from the same five values, so equal instances hash alike.
 */
using System;
using Tobii.EyeX.Config;

namespace Tobii.EyeX.EyeTracking
{
    public class UserProfileMappingData : IEquatable<UserProfileMappingData>
    {
        public Uri Uri { get; set; }
        public PhysicalMonitorInstanceId TrackingSpaceId { get; set; }
        public string UserProfileName { get; set; }
        public TrackedEyes TrackedEyes { get; set; }
        public UserCalibrationData Calibration { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            var other = obj as UserProfileMappingData;
            return other != null && Equals(other);
        }

        public bool Equals(UserProfileMappingData other)
        {
            if (other == null)
            {
                return false;
            }

            // A null property equals only a null property on the other side. When this side is
            // non-null, its own Equals decides, so a null on the other side is handled by that
            // call.
            if (Uri == null && other.Uri != null)
            {
                return false;
            }

            if (Uri != null && !Uri.Equals(other.Uri))
            {
                return false;
            }

            if (TrackingSpaceId == null && other.TrackingSpaceId != null)
            {
                return false;
            }

            if (TrackingSpaceId != null && !TrackingSpaceId.Equals(other.TrackingSpaceId))
            {
                return false;
            }

            if (Calibration == null && other.Calibration != null)
            {
                return false;
            }

            if (Calibration != null && !Calibration.Equals(other.Calibration))
            {
                return false;
            }

            // string.Equals compares ordinally and case-sensitively, and two null names count as
            // equal.
            if (!string.Equals(UserProfileName, other.UserProfileName))
            {
                return false;
            }

            if (TrackedEyes != other.TrackedEyes)
            {
                return false;
            }

            return true;
        }
        
        public override int GetHashCode()
        {
            // unchecked lets the multiply-and-xor chain wrap on overflow instead of throwing. Each
            // step multiplies the running value by 397 and xors in the next property, using 0 for
            // a null one. Because every property is settable, changing one after storing the
            // object in a hashed collection changes its hash.
            unchecked
            {
                var hashCode = (Uri != null ? Uri.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (TrackingSpaceId != null ? TrackingSpaceId.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (UserProfileName != null ? UserProfileName.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (int) TrackedEyes;
                hashCode = (hashCode*397) ^ (Calibration != null ? Calibration.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
