namespace Tobii.Statistics.Client.Common.Sessions
{
  public enum Level
  {
    /// <summary>
    /// Zero keeps nothing; each level is spaced 1000 apart, so new levels can fit between them.
    /// </summary>
    None = 0,
    /// <summary>
    /// The highest level makes the least amount of collection.
    /// </summary>
    GeneralStats = 1000,

    /// <summary>
    /// TobiiUsage level is for all information related to Tobii.
    /// </summary>
    TobiiUsage = 2000,

    /// <summary>
    /// The DesktopInteraction level is for information about 
    /// non-tobii interaction of the user with the machine.
    /// </summary>
    DesktopInteraction = 3000,

    /// <summary>
    /// The UserContent level collects (hashed) information about the content of the users usage, not only the fact that components were used.
    /// </summary>
    UserContent = 4000,

    /// <summary>
    /// The Biometric level collects sensitive biometric facts such as eye tracking and voice.
    /// </summary>
    Biometric = 5000,

    /// <summary>
    /// Use All only if you really intend to collect everything available.
    /// </summary>
    All = 65000,
  }
}
