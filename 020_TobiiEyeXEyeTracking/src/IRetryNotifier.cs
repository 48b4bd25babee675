using System;

namespace Tobii.EyeX.EyeTracking
{
    /// <summary>
    ///     Provides a simple mechanism for requests notification after some specific time.
    /// </summary>
    public interface IRetryNotifier : IDisposable
    {
        /// <summary>
        ///     Request further notification.
        /// </summary>
        /// <param name="retryAttemptIsDue">Notification to be performed.</param>
        /// <param name="errorAction">Function to execute if a notification cannot be scheduled.</param>
        void RequestNotification(Action retryAttemptIsDue, Action errorAction);
    }
}
