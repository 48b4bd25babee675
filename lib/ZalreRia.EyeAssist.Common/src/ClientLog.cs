namespace ZalreRia.EyeAssist.Common
{
    using System;
    using Client;
    using SharedComponents.Logging;

    /// <summary>
    /// The client layer's log, written to the application's log.
    /// </summary>
    public class ClientLog : ILog
    {
        public void Debug(string message)
        {
            Log.Debug(message);
        }

        public void Info(string message)
        {
            Log.Info(message);
        }

        public void Warn(string message, Exception exception = null)
        {
            Log.Warn(message, exception);
        }

        public void Error(string message, Exception exception = null)
        {
            Log.Error(message, exception);
        }
    }
}
