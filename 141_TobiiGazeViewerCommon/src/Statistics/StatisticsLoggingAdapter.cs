namespace Tobii.GazeViewer.Common.Statistics
{
    using ZalreRia.SharedComponents.Logging;

    /// <summary>
    /// Writes the statistics client's messages to the application log.
    /// </summary>
    public class StatisticsLoggingAdapter : Tobii.Statistics.Client.Common.Infrastructure.ILogger
    {
        public void Debug(string message)
        {
            Log.Debug(message);
        }

        public void Info(string message)
        {
            Log.Info(message);
        }

        public void Warning(string message)
        {
            Log.Warn(message);
        }

        public void Error(string message)
        {
            Log.Error(message);
        }
    }
}
