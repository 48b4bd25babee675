using System.Threading;
using Tobii.EyeX.Common.PropertyBag;

namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// Callers should lock on GetObjectLock when they read or change the bag from several threads.
    /// </summary>
    public interface IInteractionObject : IMutablePropertyBag
    {
        /// <summary>
        /// Gets the lock object associated with this interaction object.
        /// </summary>
        /// <returns>Lock object</returns>
        object GetObjectLock();
    }
}
