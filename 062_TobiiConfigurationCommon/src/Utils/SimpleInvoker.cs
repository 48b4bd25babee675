using System;
using Tobii.Tech.NETCommon.TrackingDevice.API;

namespace Tobii.Configuration.Common.Utils
{
    /// <summary>
    ///     Invoker that invokes the passed action directly.
    /// </summary>
    public class SimpleInvoker : IInvoker
    {
        /// <summary>
        ///     Invoke the action synchonously.
        /// </summary>
        /// <param name="action">The action to execute.</param>
        public void Invoke(Action action)
        {
            // Runs on the caller's thread, and exceptions reach the caller.
            action();
        }

        /// <summary>
        ///     Invoke the action asynchonously.
        /// </summary>
        /// <param name="action">The action to execute.</param>
        public void BeginInvoke(Action action)
        {
            // Also runs at once on the caller's thread before returning, the same as Invoke.
            action();
        }
    }
}
