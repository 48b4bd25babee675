/*
 * Adapts a GeometryMountingCallback to the native mounting completion. OnRequest calls Unregister
 * and converts the error code, then passes either the converted mounting or a default value
 * together with that code.
 */
using System;
using System.Collections.Generic;
using Tobii.Gaze.Core.Internal.DataTypes;

namespace Tobii.Gaze.Core.Internal
{
    internal class AsyncGeometryMountingCallbackWrapper : CallbackWrapperBase
    {
        private readonly GeometryMountingCallback _asyncGeometryMountingCallback;

        public AsyncGeometryMountingCallbackWrapper(GeometryMountingCallback asyncGeometryMountingCallback, List<object> callbacksInProgress)
            : base(callbacksInProgress)
        {
            _asyncGeometryMountingCallback = asyncGeometryMountingCallback;
            Callback = OnRequest;
        }

        public InternalAsyncGeometryMountingCallback Callback { get; private set; }

        private void OnRequest(ref InternalGeometryMounting internalGeometryMounting, uint errorCode, IntPtr userData)
        {
            Unregister();
            ErrorCode errorCodeEnum = ErrorMessage.ConvertToErrorCode(errorCode);
            // The native struct is converted only for Ok. Any other code yields
            // default(GeometryMounting), whose Guides, Width and Angle are zero, so a zero
            // mounting cannot be told from a failure without the code.
            _asyncGeometryMountingCallback(errorCodeEnum == ErrorCode.Ok ? TobiiConverter.ToGeometryMounting(internalGeometryMounting) : default(GeometryMounting), errorCodeEnum);
        }
    }
}
