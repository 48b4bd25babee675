namespace Tobii.Statistics.Client.Common.Infrastructure
{
    /// <summary>
    ///     Write your own logger if you are not using a framework (log4net, for example)
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Logging contract with four severity levels, from Debug up to Error.
        /// </summary>
        void Debug(string message);
        void Info(string message);
        void Warning(string message);
        void Error(string message);
    }
}
