namespace ZalreRia.SharedComponents.Logging
{
    /// <summary>
    /// Lowest level of the messages that are written, in rising order of severity.
    /// </summary>
    public enum LogLevel
    {
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }
}
