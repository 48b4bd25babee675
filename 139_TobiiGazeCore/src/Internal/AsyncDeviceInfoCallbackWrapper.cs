/*
 * Adapts a DeviceInfoCallback to the native device-info completion. OnRequest calls Unregister,
 * converts the error code and, only when it is Ok, converts the native struct through
 * TobiiConverter.ToDeviceInfo. On any error the user receives default(DeviceInfo) with the code,
 * so callers must check the code before reading the value.
 */
using System;
using System.Collections.Generic;
using Tobii.Gaze.Core.Internal.DataTypes;

namespace Tobii.Gaze.Core.Internal
{
    internal class AsyncDeviceInfoCallbackWrapper : CallbackWrapperBase
    {
        private readonly DeviceInfoCallback _asyncDeviceInfoCallback;

        public AsyncDeviceInfoCallbackWrapper(DeviceInfoCallback asyncDeviceInfoCallback, List<object> callbacksInProgress)
            : base(callbacksInProgress)
        {
            _asyncDeviceInfoCallback = asyncDeviceInfoCallback;
            Callback = OnRequest;
        }

        public InternalAsyncDeviceInfoCallback Callback { get; private set; }

        private void OnRequest(ref InternalDeviceInfo internalDeviceInfo, uint errorCode, IntPtr userData)
        {
            Unregister();
            var errorCodeEnum = ErrorMessage.ConvertToErrorCode(errorCode);
            _asyncDeviceInfoCallback(errorCodeEnum == ErrorCode.Ok ? TobiiConverter.ToDeviceInfo(internalDeviceInfo) : default(DeviceInfo), errorCodeEnum);
        }
    }
}
