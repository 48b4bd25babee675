using System.Collections.Generic;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// Interface for snapshot objects.
    /// </summary>
    public interface ISnapshot : IInteractionObject, IMutablePropertyBag, ITimestampedData
    {
        /// <summary>
        /// Gets a collection of interactors associated with this snapshot.
        /// </summary>
        /// <value>Collection of interactors</value>
        IEnumerable<IInteractor> Interactors { get; }

        /// <summary>
        /// Gets a collection of window IDs associated with this snapshot.
        /// </summary>
        /// <value>Collection of window IDs</value>
        IEnumerable<string> WindowIds { get; }

        /// <summary>
        /// Gets the bounds for this snapshot.
        /// </summary>
        /// <value>Bounds</value>
        IBounds Bounds { get; }
    }

}
