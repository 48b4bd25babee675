/*
 * Adapts a CustomCommandCallback to the native custom-command completion and holds the unmanaged
 * input blob until that completion arrives. On success OnRequest copies the native output bytes
 * into a managed array; on error it passes null. After the user callback returns, it frees the
 * input blob's Data with Marshal.FreeHGlobal.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Tobii.Gaze.Core.Internal.DataTypes;

namespace Tobii.Gaze.Core.Internal
{
    internal class AsyncCustomCommandCallbackWrapper : CallbackWrapperBase
    {
        public AsyncCustomCommandCallbackWrapper(CustomCommandCallback asyncCustomCommandCallback,
            InternalBlob internalCustomCommand, List<object> callbacksInProgress)
            : base(callbacksInProgress)
        {
            _asyncCustomCommandCallback = asyncCustomCommandCallback;
            // The input blob is kept so its Data can be released once the command completes. It
            // must therefore come from Marshal.AllocHGlobal and stay untouched until then.
            _internalCustomCommandIn = internalCustomCommand;
            Callback = OnRequest;
        }

        public InternalAsyncCustomCommandCallback Callback { get; private set; }

        private void OnRequest(ref InternalBlob internalCustomCommandOut, uint errorCode, IntPtr userData)
        {
            Unregister();
            var errorCodeEnum = ErrorMessage.ConvertToErrorCode(errorCode);
            if (errorCodeEnum == ErrorCode.Ok) {
                // ActualSize bytes are copied so the user receives a managed array, for example a
                // 12-byte array when ActualSize is 12.
                var resultarray = new byte[internalCustomCommandOut.ActualSize];
                Marshal.Copy(internalCustomCommandOut.Data, resultarray, 0, (int)internalCustomCommandOut.ActualSize);

                _asyncCustomCommandCallback(resultarray, errorCodeEnum);
            }
            else
                _asyncCustomCommandCallback(null, errorCodeEnum);

            Marshal.FreeHGlobal(_internalCustomCommandIn.Data);
        }

        private readonly CustomCommandCallback _asyncCustomCommandCallback;
        private readonly InternalBlob _internalCustomCommandIn;
    }
}
