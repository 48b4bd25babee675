using System;
using System.Windows.Threading;

namespace Tobii.EyeX.Common.Presentation.Extensions
{
    public static class DispatcherExtensions
    {
        /// <summary>
        /// Queues the action on the dispatcher without waiting for it.
        /// </summary>
        public static DispatcherOperation BeginInvoke(this Dispatcher dispatcher, Action action)
        {
            return dispatcher.BeginInvoke(action);
        }
    }
}
