namespace Tobii.Tech.NETCommon.Mathematics
{
    /// <summary>
    /// Specifies how two volumes are related.
    /// </summary>
    public enum ContainmentType
    {
        /// <summary>
        /// There is no overlap between two volumes.
        /// </summary>
        Disjoint,

        /// <summary>
        /// One volume is completely inside the other.
        /// </summary>
        Contains,

        /// <summary>
        /// The volumes overlap.
        /// </summary>
        Intersects,
    }
}
