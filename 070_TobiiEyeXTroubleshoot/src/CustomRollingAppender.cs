using System;
using log4net.Appender;
using Tobii.EyeX.Troubleshoot.ViewModels;

namespace Tobii.EyeX.Troubleshoot
{
    /// <summary>
    /// The troubleshooter's log file (configured in the application's log4net section): the support package takes
    /// its file. It closes the file when the troubleshooter stops logging on exit.
    /// </summary>
    public class CustomRollingAppender : RollingFileAppender
    {
        public CustomRollingAppender()
        {
            TroubleshootMainViewModel.StopLog += OnStopLog;
        }

        private void OnStopLog(object sender, EventArgs e)
        {
            TroubleshootMainViewModel.StopLog -= OnStopLog;
            Close();
        }
    }
}
