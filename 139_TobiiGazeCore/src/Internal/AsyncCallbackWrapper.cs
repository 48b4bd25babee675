/*
 * Adapts a CompletionStatusCallback to the native signature, which reports only an error code.
 * OnRequest calls the base class's Unregister first and then passes the converted ErrorCode to the
 * user's callback.
 */
using System;
using System.Collections.Generic;

namespace Tobii.Gaze.Core.Internal
{
    internal class AsyncCallbackWrapper : CallbackWrapperBase
    {
        public AsyncCallbackWrapper(CompletionStatusCallback asyncCallback, 
            List<object> callbacksInProgress)
            : base(callbacksInProgress)
        {
            _asyncCallback = asyncCallback;
            Callback = OnRequest;
        }

        public InternalAsyncCallback Callback { get; private set; }

        private void OnRequest(uint errorCode, IntPtr userData)
        {
            Unregister();
            _asyncCallback(ErrorMessage.ConvertToErrorCode(errorCode));
        }

        private readonly CompletionStatusCallback _asyncCallback;
    }
}
