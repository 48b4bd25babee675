using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Common.Sessions;

namespace Tobii.Statistics.Client.Engine
{
    /// <summary>
    /// Explicit values keep the numbers stable if members are reordered. Chooses when recorded
    /// sessions are sent: at startup, on dispose, immediately, manually or never.
    /// </summary>
    public enum SubmissionPolicy
    {
        /// <summary>
        /// Submit previous seessions on startup in a session named "Session-Count" within this Process (same PID).
        /// Usually means within this app launch.
        /// </summary>
        PreviousSessionsOnStartWithinThisProcess = 0,

        /// <summary>
        /// On dispose, write this session to file, but don't send immediately. Will only try to send previous sessions.
        /// </summary>
        ThisSessionOnDispose = 1,

        /// <summary>
        /// Submit immediately, within 4-5 seconds.
        /// Used for End-User-License-Agreement type statitics.
        /// </summary>
        RightHereRightNow = 2,

        /// <summary>
        /// Don't submit
        /// </summary>
        NoSubmission = 3,

        /// <summary>
        /// The consumer of the API is responsible for manually calling Upload() once (or never).
        /// </summary>
        ManualSubmission = 4
    }
}
