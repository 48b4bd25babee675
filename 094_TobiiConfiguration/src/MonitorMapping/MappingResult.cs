namespace Tobii.Configuration.MonitorMapping
{
    /// <summary>
    /// How a monitor mapping session ended.
    /// </summary>
    public enum MappingResult
    {
        Success,
        Aborted,
        Error,
        FatalError
    }
}
