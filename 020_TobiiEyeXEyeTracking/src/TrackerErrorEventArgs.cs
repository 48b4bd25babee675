/*
 * Immutable event data that carries the internal error code passed along with a tracker error
 * event.
 */
using System;

namespace Tobii.EyeX.EyeTracking
{
    public sealed class TrackerErrorEventArgs : EventArgs
    {
        public TrackerErrorEventArgs(EyeXInternalErrorCode eyeXInternalError)
        {
            EyeXInternalError = eyeXInternalError;
        }

        public EyeXInternalErrorCode EyeXInternalError { get; }
    }
}
