/*
 * Adapts a CalibrationCallback to the native calibration completion. OnRequest calls Unregister
 * and converts the native error code. On success the user gets a Calibration built from the native
 * blob; on any error it is built from IntPtr.Zero. The converted code is passed along in both
 * cases.
 */
using System;
using System.Collections.Generic;

namespace Tobii.Gaze.Core.Internal
{
    internal class AsyncCalibrationCallbackWrapper : CallbackWrapperBase
    {
        public AsyncCalibrationCallbackWrapper(CalibrationCallback calibrationCallback, List<object> callbacksInProgress)
            : base(callbacksInProgress)
        {
            _calibrationCallback = calibrationCallback;
            Callback = OnRequest;
        }
        
        public InternalAsyncCalibrationCallback Callback { get; private set; }

        private void OnRequest(IntPtr calibrationBlob, uint errorCode, IntPtr userData)
        {
            Unregister();
            var errorCodeEnum = ErrorMessage.ConvertToErrorCode(errorCode);
            _calibrationCallback(errorCodeEnum == ErrorCode.Ok ? 
                new Calibration(calibrationBlob) : new Calibration(IntPtr.Zero), errorCodeEnum);
        }

        private readonly CalibrationCallback _calibrationCallback;
    }
}
