/*
 * Sets up the single-instance start-up of the update notifier. The constructor keeps the injected
 * providers and, when started in a restart mode, waits for an older process of the same name to
 * exit. CreateApplicationInstance hands the same four dependencies to a new Application.
 * GlobalInitialize configures logging under the product name and falls back to the Windows event
 * log if that fails.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Tobii.Cx.Popup.Common;
using Tobii.Cx.Popup.Common.Logging;
using Tobii.Cx.Popup.Common.NameProviders;
using Tobii.Cx.Popup.Common.SettingsProviders;
using Tobii.Cx.Popup.Common.Utilities;
using Tobii.UpdateNotifier.EyeControl;

namespace Tobii.UpdateNotifier
{
    public class ApplicationSingleInstanceContext : SingleInstanceContext
    {
        private readonly INameProvider _nameProvider;
        private readonly ISerialNumberProvider _serialNumberProvider;
        private readonly ISettingsProvider _settingsProvider;
        private readonly EyeTrackingServerHelper _eyeTrackingServerHelper;

        public ApplicationSingleInstanceContext(INameProvider nameProvider, ISerialNumberProvider serialNumberProvider, ISettingsProvider settingsProvider, EyeTrackingServerHelper eyeTrackingServerHelper)
        {
            IsSingleInstance = true;
            _nameProvider = nameProvider;
            _serialNumberProvider = serialNumberProvider;
            _settingsProvider = settingsProvider;
            _eyeTrackingServerHelper = eyeTrackingServerHelper;
            var args = Environment.GetCommandLineArgs();
            if (args.Length > 1)
            {
                // Only these three first arguments trigger the wait; any other argument, or none,
                // lets start-up go on at once.
                if (args[1] == "Restart" ||
                    args[1] == "RestartForAdminInstall" ||
                    args[1] == "RestartCheckForUnlockedSoftware")
                {
                    // Wait for the old instance to die
                    var processName = Process.GetCurrentProcess().ProcessName;
                    var numProcesses = Process.GetProcessesByName(processName).Length;
                    // Polls once a second while another process of the same name runs, for at most
                    // ten tries; e.g. if the old instance exits after 3 seconds the loop stops
                    // after three sleeps, and if it never exits start-up continues after about 10
                    // seconds.
                    for (int i = 0; numProcesses > 1 && i < 10; ++i)
                    {
                        Thread.Sleep(1000);
                        numProcesses = Process.GetProcessesByName(processName).Length;
                    }
                }
            }
        }


        protected override ApplicationBase CreateApplicationInstance()
        {
            return new Application(_nameProvider, _serialNumberProvider, _settingsProvider, _eyeTrackingServerHelper);
        }

        protected override void GlobalInitialize()
        {
            try
            {
                Tobii.Cx.Popup.Common.Logging.Log.Configure(_nameProvider.UpdateNotifierProductName);
                Tobii.Cx.Popup.Common.Logging.Log.Info("Logging initialized.");
            }
            catch (Exception e)
            {
                // Logging is unusable here, so the error goes to the event log with the product
                // name as source; a SecurityException from that write is swallowed so start-up
                // continues without any log.
                try
                {
                    EventLog.WriteEntry(_nameProvider.UpdateNotifierProductName, "Could not read log config file" + Environment.NewLine + e.Message + Environment.NewLine + e.StackTrace, EventLogEntryType.Error);
                }
                catch (System.Security.SecurityException)
                {
                }
            }
        }
    }
}
