using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// Interface for 2D data with timestamps.
    /// </summary>
    public interface ITimestampedVector2 : ITimestampedData
    {
        /// <summary>
        /// Gets the vector.
        /// </summary>
        /// <value>Vector</value>
        Vector2 Vector2 { get; }
    }
}
