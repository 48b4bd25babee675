using System.Collections.Generic;
using Tobii.EyeX.Common.PropertyBag;

namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// Interface for query received from EyeX Engine.
    /// </summary>
    public interface IQuery : IInteractionObject, IMutablePropertyBag
    {
        /// <summary>
        /// Gets the bounds to which this query applies.
        /// </summary>
        /// <value>Bounds</value>
        IBounds Bounds { get; }

        /// <summary>
        /// Gets the process ID to which this query applies.
        /// </summary>
        /// <value>Process ID</value>
        string ProcessId { get; }
        
        /// <summary>
        /// Gets the window IDs to which this query applies.
        /// </summary>
        /// <value>Collection of window IDs</value>
        IEnumerable<string> WindowIds { get; }
    }
}
