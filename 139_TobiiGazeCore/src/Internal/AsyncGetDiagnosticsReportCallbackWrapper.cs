/*
 * Turns a native one-shot diagnostics-report callback into a managed one that receives a byte
 * array and an ErrorCode. The wrapper registers itself in a shared in-progress list on
 * construction and removes itself when the native side answers.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Tobii.Gaze.Core.Internal
{
    internal class AsyncGetDiagnosticsReportCallbackWrapper : CallbackWrapperBase
    {
        private readonly GetDiagnosticsReportCallback _getDiagnosticsReportCallback;

        public AsyncGetDiagnosticsReportCallbackWrapper(GetDiagnosticsReportCallback getDiagnosticsReportCallback, List<object> callbacksInProgress)
            : base(callbacksInProgress)
        {
            _getDiagnosticsReportCallback = getDiagnosticsReportCallback;
            Callback = OnRequest;
        }

        public InternalGetDiagnosticsReportCallback Callback { get; private set; }

        private void OnRequest(ref DataTypes.InternalBlob blob, uint errorCode, System.IntPtr userData)
        {
            // Unregistering comes first, so the wrapper leaves the in-progress list on both the
            // error path and the success path.
            Unregister();

            ErrorCode result = ErrorMessage.ConvertToErrorCode(errorCode);

            // On failure the managed callback gets null instead of an array, together with the
            // converted error code.
            if (result != ErrorCode.Ok)
            {
                _getDiagnosticsReportCallback(null, result);
                return;
            }

            // Exactly ActualSize bytes are copied from the native blob into a new managed array.
            // The callback therefore holds its own buffer rather than a pointer into native
            // memory.
            var diagnosticsBytes = new byte[blob.ActualSize];
            Marshal.Copy(blob.Data, diagnosticsBytes, 0, (int)blob.ActualSize);

            _getDiagnosticsReportCallback(diagnosticsBytes, result);
        }
    }
}
