using System.Collections.Generic;
using Tobii.EyeX.Client;
using Tobii.Interaction.Client;

namespace Tobii.Interaction.Model
{
    /// <summary>
    /// Contract for a query over on-screen regions; implementers supply both a fresh and a cached
    /// window id list, so callers can pick between recomputing and reusing.
    /// </summary>
    public interface IQuery
    {
        /// <summary>
        /// Raw bounds of the query; GetBoundsRect returns null when no rectangle is set.
        /// </summary>
        Bounds Bounds { get; }
        /// <summary>
        /// Returns the WindowIds where the Query should search for Interactables.
        /// </summary>
        IEnumerable<string> WindowIds { get; }

        /// <summary>
        /// The bounds on which this node should be handled.
        /// </summary>
        Rect? GetBoundsRect();

        /// <summary>
        /// Unlike the property WindowIds, GetCachedWindowIds does not make a new calculation on WindowIds.
        /// Instead it returns the cached values.
        /// </summary>
        IEnumerable<string> GetCachedWindowIds();
    }
}
