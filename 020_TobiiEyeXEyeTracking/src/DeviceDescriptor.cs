using System;
using System.Collections.Generic;
using Tobii.Gaze.Core;

namespace Tobii.EyeX.EyeTracking
{
    /// <summary>
    /// Holder class for URI, DeviceInfo and stream type IDs
    /// </summary>
    public struct DeviceDescriptor : IEquatable<DeviceDescriptor>
    {
        public Uri Uri;
        public DeviceInfo DeviceInfo;
        public IEnumerable<StreamTypeId> StreamTypeIds;
        public bool IsBuiltInDevice;

        /// <summary>
        /// Determines whether the specified object is equal to this instance.
        /// </summary>
        /// <param name="other">The other.</param>
        public bool Equals(DeviceDescriptor other)
        {
            // Identity is the Uri alone; DeviceInfo, stream types and the built-in flag take no
            // part in equality. A default instance has a null Uri and throws here.
            return Uri.Equals(other.Uri);
        }

        public override int GetHashCode()
        {
            int hash = Uri.GetHashCode();
            return hash;
        }
    }
}
