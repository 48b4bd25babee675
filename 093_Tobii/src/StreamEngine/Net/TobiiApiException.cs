/*
 * Exception carrying a native result code, with its message looked up natively from that code.
 */
using System;

namespace Tobii.StreamEngine.Net
{
    public class TobiiApiException : Exception
    {
        public tobii_error_t ResultCode { get; }

        public TobiiApiException(tobii_error_t resultCode) : base(Interop.tobii_error_message(resultCode))
        {
            ResultCode = resultCode;
        }
    }
}
