using System;

namespace Tobii.Statistics.Client.Engine
{
  public enum SubmissionPolicy
  {
    /// <summary>
    /// Submit all sessions found that are not marked as brand new at the time of startup within the same process.
    /// Opening the same directory in more than one process is not supported.
    /// </summary>
    PreviousSessionsOnStartWithinThisProcess,

    /// <summary>
    /// Submit this session only, at end time of it. See IDisposable.
    /// </summary>
    ThisSessionOnDispose,

    /// <summary>
    /// Submit all sessions that are not new, at the time of startup, which is NOT done within any specific process.
    /// Dangerous if it happens to run in two processes at once.
    /// </summary>
    RightHereRightNow,

    /// <summary>
    /// No submission.
    /// </summary>
    NoSubmission,

    /// <summary>
    /// No automatic submission, no automatic retry at startup.
    /// </summary>
    ManualSubmission
  }
}
