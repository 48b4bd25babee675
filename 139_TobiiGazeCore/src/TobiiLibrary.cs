using System;

namespace Tobii.Gaze.Core
{
    /// <summary>
    /// Internal implementation.
    /// </summary>
    public abstract class TobiiLibrary : ITobiiLibrary
    {
        public abstract string LibraryVersion();

        /// <summary>
        /// A null file name is rejected here before it reaches the native call; any nonzero native
        /// result is turned into an EyeTrackerException.
        /// </summary>
        public void SetLogging(string fileName, LogLevel logLevel)
        {
            if (fileName == null)
                throw new ArgumentNullException("fileName");

            var result = DoSetLogging(fileName, logLevel);
            ThrowOnError(ErrorMessage.ConvertToErrorCode(result));
        }

        /* The default implementation of Dispose(bool) does nothing. Derived instances that contain resources that need
        to be cleaned up should override this method, clean up their resources and then call the base implementation. */
        protected virtual void Dispose(bool disposing)
        {
        }

        protected abstract int DoSetLogging(string fileName, LogLevel logLevel);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Every code other than Ok throws, and no error code is ever ignored silently here.
        /// </summary>
        protected static void ThrowOnError(ErrorCode errorCode)
        {
            if (errorCode != ErrorCode.Ok)
            {
                throw new EyeTrackerException(errorCode);
            }
        }
    }
}
