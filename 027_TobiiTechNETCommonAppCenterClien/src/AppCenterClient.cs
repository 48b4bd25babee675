/*
 * Starts the App Center SDK with Analytics and Crashes on a separate thread and waits a bounded
 * time for it. StartAppCenter creates a worker thread that configures and starts App Center,
 * reporting progress through the caller's delegates. The calling thread then blocks for up to
 * Timeout seconds before it logs a timeout and returns.
 */
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;
using System.Threading;

namespace Tobii.Tech.NETCommon.AppCenterClient
{
    public static class AppCenterClient
    {
        public static readonly string TobiiServiceAppId = "<SERVICE_APP_ID>";

        public static readonly string InteractionEngineAppId = "<INTERACTION_ENGINE_APP_ID>";

        public static readonly string InteractionAppId = "<INTERACTION_APP_ID>";

        public static readonly string TroubleshootAppId = "<TROUBLESHOOT_APP_ID>";

        public static readonly string PortalAppId = "<PORTAL_APP_ID>";

        public static readonly string ConfigAppId = "<CONFIG_APP_ID>";

        public static readonly string DiagnosticsAppId = "<DIAGNOSTICS_APP_ID>";

        /// <summary>
        /// Seconds, converted by TimeSpan.FromSeconds, so 2 means StartAppCenter blocks its caller
        /// for at most two seconds.
        /// </summary>
        public static readonly double Timeout = 2;

        public delegate void LogDelegate(string message, Exception exception = null);

        public static void StartAppCenter(string identifier, LogDelegate logInfo, LogDelegate logError)
        {
            Thread appCenterThread = new Thread(() =>
            {
                try
                {
                    // A null or empty identifier ends the worker silently, without logging.
                    if (string.IsNullOrEmpty(identifier))
                    {
                        return;
                    }

                    logInfo("Starting App Center...");
                    AppCenter.Configure(identifier);

                    if (AppCenter.Configured)
                    {
                        AppCenter.Start(typeof(Analytics), typeof(Crashes));
                        // Subscribed only after a successful Start, and each call that reaches
                        // this point adds another handler.
                        Crashes.SentErrorReport += (sender, e) =>
                        {
                            logInfo($"Error report(id = {e.Report.Id}) is sent to App Center!");
                        };
                        logInfo("App Center gets started.");
                    }
                    else
                    {
                        logInfo("App Center not configured");
                    }
                }
                catch (Exception ex)
                {
                    // Catching here keeps a configuration or start failure from escaping the
                    // worker thread, where an unhandled exception would end the process.
                    logError("App Center started failed, skip it. Exception was caught: ", ex);
                }
            });

            appCenterThread.Start();
            TimeSpan waitTimespan = TimeSpan.FromSeconds(Timeout);
            // On timeout the worker is not stopped, so it keeps running and may still log
            // afterwards.
            if (!appCenterThread.Join(waitTimespan))
            {
                logInfo($"App Center failed to connect: {Timeout} timeout");
            }
        }
    }
}
