using System;
using Tobii.Experience.Streaming.DeviceAdapter;

namespace Tobii.Tech.NETCommon.TrackingDevice.API
{
    /// <summary>
    /// Exception carrying the ResultCode of a failed tracking device call; no message text is set.
    /// </summary>
    public class TrackingDeviceException : Exception
    {
        /// <summary>
        /// Creates an instance of tracker exception.
        /// </summary>
        /// <param name="resultCode">The result code that caused the exception.</param>
        public TrackingDeviceException(ResultCode resultCode)
        {
            ResultCode = resultCode;
        }

        /// <summary>
        /// Gets the result code that caused the exception.
        /// </summary>
        public ResultCode ResultCode { get; }
    }
}
