/*
 * Opens or probes an app registered for a custom URI scheme, and opens a Store product page,
 * logging each attempt. The install check races a URI-support query against a short timeout and
 * treats a timeout as not installed. The silent start goes through the shell with an extra
 * argument instead of through the launcher.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Windows.System;
using Tobii.Experience.Logging;
using Tobii.Experience.Logging.Abstractions;


namespace Tobii.Tech.NETCommon.UWP
{
    public class SystemLauncher : ISystemLauncher
    {
        /// <summary>
        /// Upper bound on the install check; the URI-support query can take longer than this.
        /// </summary>
        readonly TimeSpan _timeout = TimeSpan.FromMilliseconds(500);
        static readonly string UriTobiiEyeTracking = "tobiieyetracking:";
        static readonly string UriWindowsStore = "ms-windows-store://pdp/?productid=YOUR_STORE_PRODUCT_ID";
        static readonly string OpenSilentArgument = " --autostartsilent";

        /// <summary>
        /// Checks if Experience app is installed. Timeout returns false.
        /// </summary>
        public async Task<bool> IsExperienceAppInstalled()
        {
            var appInstalledTask = UWPLauncher.QueryUriSupportAsync(new Uri(UriTobiiEyeTracking),
                LaunchQuerySupportType.Uri);
            // The delay task is mapped to Unknown so both tasks yield the same type. If 500 ms
            // pass first, Unknown wins and the method returns false, while the slower query keeps
            // running and its result is ignored.
            var completedTask = await Task.WhenAny(appInstalledTask,
                Task.Delay(_timeout)
                    .ContinueWith(task => LaunchQuerySupportStatus.Unknown));
            if (completedTask != appInstalledTask) {
                this.LogError($" Checked if Experience app is installed. Operation timed out");
            }

            return await completedTask == LaunchQuerySupportStatus.Available;
        }

        public async Task<bool> OpenTheExperienceApp()
        {
            this.LogInfo($"Launching the experience app. Uri: {UriTobiiEyeTracking}");
            // Returns the launcher's own success flag, without checking first whether the scheme
            // is supported.
            return await UWPLauncher.LaunchUriAsync(new Uri(UriTobiiEyeTracking));
        }

        /// <summary>
        /// Open the Experience app in such a way that the window will not shows, and started hidden as
        /// one tray-icon.
        /// </summary>
        public bool StartExperienceAppSilentBackgroundProcessing()
        {
            try {
                // UseShellExecute passes the combined string "tobiieyetracking: --autostartsilent"
                // to the shell, which resolves the URI scheme.
                var startInfo = new ProcessStartInfo() {
                    UseShellExecute = true,
                    FileName = $"{UriTobiiEyeTracking}{OpenSilentArgument}",
                };

                // Disposing the Process only releases this handle; the started program keeps
                // running. The result is Start's return value.
                using (var process = new Process() {StartInfo = startInfo}) {
                    return process.Start();
                }
            }
            catch (Exception e) {
                this.LogError($"Failed to launch Experience app silent background processing", e);
                return false;
            }
        }

        public async Task OpenWindowsStore()
        {
            this.LogInfo($"Navigate to window store. Uri: {UriWindowsStore}");
            // The launch result is discarded, so callers cannot tell whether the page opened.
            await UWPLauncher.LaunchUriAsync(new Uri(UriWindowsStore));
        }
    }
}
