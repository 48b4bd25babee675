namespace ZalreRia.EyeAssist.Foundation.Analytics
{
    using System;
    using SharedComponents.Logging;

    /// <summary>
    /// The program's usage session: when it started, and on ending, how long it lasted (to the log).
    /// </summary>
    public static class AnalyticsUtil
    {
        private static DateTime? _sessionStart;

        public static void Setup()
        {
            _sessionStart = DateTime.UtcNow;
            Log.Info("Usage session started.");
        }

        public static void Dispose()
        {
            if (_sessionStart.HasValue)
            {
                Log.InfoFormat("Usage session ended after {0:0} s.", (DateTime.UtcNow - _sessionStart.Value).TotalSeconds);
                _sessionStart = null;
            }
        }
    }
}
