/*
 * Adapts a DisplayAreaCallback to the native display-area completion. OnRequest calls Unregister,
 * converts the error code and, only when it is Ok, converts the native struct through
 * TobiiConverter.ToDisplayArea. On any error the user receives default(DisplayArea) with the code,
 * so callers must check the code before reading the value.
 */
using System;
using System.Collections.Generic;
using Tobii.Gaze.Core.Internal.DataTypes;

namespace Tobii.Gaze.Core.Internal
{
    internal class AsyncDisplayAreaCallbackWrapper : CallbackWrapperBase
    {
        private readonly DisplayAreaCallback _displayAreaCallback;

        public AsyncDisplayAreaCallbackWrapper(DisplayAreaCallback displayAreaCallback, List<object> callbacksInProgress)
            : base(callbacksInProgress)
        {
            _displayAreaCallback = displayAreaCallback;
            Callback = OnRequest;
        }

        public InternalAsyncDisplayAreaCallback Callback { get; private set; }

        private void OnRequest(ref InternalDisplayArea internalDisplayArea, uint errorCode, IntPtr userData)
        {
            Unregister();
            var errorCodeEnum = ErrorMessage.ConvertToErrorCode(errorCode);
            _displayAreaCallback(errorCodeEnum == ErrorCode.Ok ? TobiiConverter.ToDisplayArea(internalDisplayArea) : default(DisplayArea), errorCodeEnum);
        }
    }
}
