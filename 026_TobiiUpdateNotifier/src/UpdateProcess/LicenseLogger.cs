/*
 * Passes the licensing library's log messages on to the application's static Log, with one call
 * per severity level.
 */
using Tobii.Cx.Popup.Common.Logging;
using Tobii.Licensing;

namespace Tobii.UpdateNotifier.UpdateProcess
{
    internal class LicenseLogger : ILicenseLogger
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
            // The licensing warning level maps to Log.Warn.
            Log.Warn(message);
        }

        public void Error(string message)
        {
            Log.Error(message);
        }
    }
}
