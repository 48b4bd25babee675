/*
 * Gives callback wrappers a shared registry: construction adds the wrapper to a caller-owned list,
 * and Unregister removes it. While listed, the wrapper and its delegate stay reachable from that
 * list.
 */
using System.Collections.Generic;

namespace Tobii.Gaze.Core.Internal
{
    internal class CallbackWrapperBase
    {
        private readonly List<object> _callbacksInProgress;

        public CallbackWrapperBase(List<object> callbacksInProgress)
        {
            _callbacksInProgress = callbacksInProgress;
            Register();
        }

        protected void Unregister()
        {
            // Register and Unregister both lock on the list itself, so wrappers sharing one list
            // can add and remove themselves from different threads.
            lock (_callbacksInProgress)
            {
                _callbacksInProgress.Remove(this);
            }
        }

        private void Register()
        {
            lock (_callbacksInProgress)
            {
                _callbacksInProgress.Add(this);
            }
        }
    }
}
