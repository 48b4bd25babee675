using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// Interface for 3D data with timestamps.
    /// </summary>
    public interface ITimestampedVector3 : ITimestampedData
    {
        /// <summary>
        /// Gets the vector.
        /// </summary>
        /// <value>Vector</value>
        Vector3 Vector3 { get; }
    }

}
