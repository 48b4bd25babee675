namespace Tobii.Statistics.Client.Engine
{
  /// <summary>
  /// Tells the engine which moment set off a submission, to be matched with the policy.
  /// </summary>
  internal enum SubmissionTiming
  {
    /// <summary>
    /// Start up now
    /// </summary>
    Startup,

    /// <summary>
    /// Shutting down now
    /// </summary>
    Shutdown,
    
    /// <summary>
    /// A manual submission call is made now
    /// </summary>
    Manual
  }
}
