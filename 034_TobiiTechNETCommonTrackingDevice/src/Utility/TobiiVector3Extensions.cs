using Tobii.StreamEngine;
using Vector3 = Tobii.Tech.NETCommon.Mathematics.Vector3;

namespace Tobii.Tech.NETCommon.TrackingDevice.Utility
{
    /// <summary>
    /// This class represents the <see cref="TobiiVector3"/> extensions.
    /// </summary>
    public static class TobiiVector3Extensions
    {
        /// <summary>
        /// Converts the <see cref="TobiiVector3"/> to <see cref="Vector3"/>.
        /// </summary>
        /// <param name="value">the given value instance</param>
        /// <returns>the converted <see cref="Vector3"/> instance.</returns>
        public static Vector3 ToVector3(this in TobiiVector3 value)
        {
            // Components are copied one to one; no axis is flipped or scaled, so units stay those
            // of the native vector.
            return new Vector3(value.x, value.y, value.z);
        }
    }
}
