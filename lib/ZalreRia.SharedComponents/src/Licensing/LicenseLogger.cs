namespace ZalreRia.SharedComponents.Licensing
{
    using Logging;
    using Tobii.Licensing;

    /// <summary>
    /// Writes the licence library's messages to the application log.
    /// </summary>
    public class LicenseLogger : ILicenseLogger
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
