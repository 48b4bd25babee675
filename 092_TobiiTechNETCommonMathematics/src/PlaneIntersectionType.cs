namespace Tobii.Tech.NETCommon.Mathematics
{
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Defines how the <see cref="Plane"/> intersects with other bounding volumes.
    /// </summary>
    public enum PlaneIntersectionType
    {
        /// <summary>
        /// The entire bounding volume is in front of this plane.
        /// </summary>
        Front,

        /// <summary>
        /// The entire bounding volume is behind this plane.
        /// </summary>
        Back,

        /// <summary>
        /// The bounding volume intersects the plane.
        /// </summary>
        Intersecting
    }
}
