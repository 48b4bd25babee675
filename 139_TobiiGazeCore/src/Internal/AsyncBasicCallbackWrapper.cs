/*
 * Adapts a parameterless CompletionCallback to the native asynchronous callback signature.
 * OnRequest first calls the base class's Unregister, then calls the user's callback; the native
 * user data pointer is ignored. The delegate is held in Callback, so it lives as long as the
 * wrapper.
 */
using System;
using System.Collections.Generic;

namespace Tobii.Gaze.Core.Internal
{
    internal class AsyncBasicCallbackWrapper : CallbackWrapperBase
    {
        public AsyncBasicCallbackWrapper(CompletionCallback asyncBasicCallback, List<object> callbacksInProgress)
            : base(callbacksInProgress)
        {
            _asyncBasicCallback = asyncBasicCallback;
            Callback = OnRequest;
        }

        public InternalAsyncBasicCallback Callback { get; private set; }

        private void OnRequest(IntPtr userData)
        {
            Unregister();
            _asyncBasicCallback();
        }

        private readonly CompletionCallback _asyncBasicCallback;
    }
}
