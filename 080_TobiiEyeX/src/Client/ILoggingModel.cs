namespace Tobii.EyeX.Client
{
    /// <summary>
    /// A logging model that can be plugged into EyeX.
    /// </summary>
    public interface ILoggingModel
    {
        /// <summary>
        /// Targets is a LogTarget flags value, so several outputs can be combined.
        /// </summary>
        LogTarget Targets { get; }
        void Write(LogLevel level, string scope, string message);
    }
}
