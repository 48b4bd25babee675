/*
 * Exception that carries an internal error code. The constructors taking a Stream Engine error or
 * a TobiiApiException translate its result code through InternalApiHelper, while the others take
 * the code as given.
 */
using Tobii.StreamEngine;
using Tobii.StreamEngine.Net;

namespace Tobii.EyeX.EyeTracking
{
    public class EyeXInternalException : System.Exception
    {
        public EyeXInternalException(string message, EyeXInternalErrorCode resultCode)
            : base(message)
        {
            ResultCode = resultCode;
        }

        /// <summary>
        /// No message is passed, so Message is the default System.Exception text.
        /// </summary>
        public EyeXInternalException(EyeXInternalErrorCode resultCode)
        {
            ResultCode = resultCode;
        }

        public EyeXInternalException(string message, tobii_error_t resultCode)
            : base(message)
        {
            ResultCode = InternalApiHelper.ApiResultToEyeXInternalErrorCode(resultCode);
        }

        public EyeXInternalException(TobiiApiException ex)
            :base(ex.Message)
        {
            ResultCode = InternalApiHelper.ApiResultToEyeXInternalErrorCode(ex.ResultCode);
        }

        public EyeXInternalErrorCode ResultCode { get; set; }
    }
}
