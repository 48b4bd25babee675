/*
 * Opens fixed web pages and the bundled EULA PDF. Each Visit method passes a constant URL to
 * VisitWebPage, or for feedback pages a constant plus an app version, and VisitWebPage starts it
 * with Process.Start on a thread-pool task. ShowEulaAsync instead picks a culture-specific ms-appx
 * PDF and hands it to the default file handler through UWPLauncher. Launch failures in both paths
 * are logged, not thrown.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading.Tasks;
using Windows.Storage;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.Tech.NETCommon.UWP
{
    public class WebPageLauncher : IWebPageLauncher
    {
        public static string GhostPageUrlString = "gaming.vendor.example/software/ghost/";

        private const string DiscordUrl = "https://discord.gg/tobiigaming";
        private const string HelpCentreUrl = "https://help.vendor.example/?utm_medium=referral&utm_source=tobiicoresw&utm_content=portal";
        private const string GameHubDownloadUrl = "https://gaming.vendor.example/downloadlatest/?bundle=game-hub";
        private const string MobalyticsUrl = "https://eyetracking.mobalytics.gg/";
        private const string TobiiGhostUrl = "https://gaming.vendor.example/router/?intent=ghost/";
        private const string TobiiGhostDownloadUrl = "https://gaming.vendor.example/downloadlatest/?bundle=ghost";
        private const string TobiiGhostLearnMoreUrl = "https://www.twitch.tv/ext/aug73iqv77n9asj9zoh2o0sg4d8mdr";
        private const string TobiiGhostHelpUrl = "https://help.vendor.example/hc/en-us/articles/210245345-Show-off-your-gaming-skills-with-Streaming-Gaze-Overlay";
        private const string CyberelAcademyUrl = "https://gaming.vendor.example/router/?intent=cyberelacademy";
        private const string TobiiGamingGamesUrl = "https://gaming.vendor.example/games/?utm_medium=referral&utm_source=tobiicoresw&utm_content=portal";
        private const string PrivacyPolicyUrl = "https://www.vendor.example/group/privacy-policy/";
        /// <summary>
        /// The feedback URLs end in "?appversion=" so that the version string can be appended
        /// directly.
        /// </summary>
        private const string FeedbackUrlET5 = "https://gaming.vendor.example/feedback/et5/?appversion=";
        private const string FeedbackUrlAware = "https://gaming.vendor.example/feedback/aware/?appversion=";
        private const string FeedbackUrlHorizon = "https://gaming.vendor.example/feedback/horizon/?appversion=";
        private const string FeedbackUrlHorizonLite = "https://gaming.vendor.example/feedback/horizonlite/?appversion=";
        private const string EulaUrl = "ms-appx:///Tobii.EyeTracking.Portal.WPF/Docs/Tobii Eye Tracking End-User License and Use Agreement.pdf";
        private const string EulaUrlLanguageTag = "ms-appx:///Tobii.EyeTracking.Portal.WPF/Docs/Tobii Eye Tracking End-User License and Use Agreement - {0}.pdf";

        /// <summary>
        /// Each of these wrappers returns VisitWebPage's task, so awaiting one waits only for the
        /// launch attempt, not for the page to load.
        /// </summary>
        public Task VisitHelpCenter()
        {
            return VisitWebPage(HelpCentreUrl);
        }

        public Task VisitDiscord()
        {
            return VisitWebPage(DiscordUrl);
        }

        public Task VisitGameHubDownload()
        {
            return VisitWebPage(GameHubDownloadUrl);
        }

        public Task VisitCyberelAcademy()
        {
            return VisitWebPage(CyberelAcademyUrl);
        }

        public Task VisitTobiiGhost()
        {
            return VisitWebPage(TobiiGhostUrl);
        }

        public Task VisitTobiiGhostDownload()
        {
            return VisitWebPage(TobiiGhostDownloadUrl);
        }

        public Task VisitTobiiGhostLearnMore()
        {
            return VisitWebPage(TobiiGhostLearnMoreUrl);
        }

        public Task VisitTobiiGhostHelp()
        {
            return VisitWebPage(TobiiGhostHelpUrl);
        }

        public Task VisitTobiiGamingGames()
        {
            return VisitWebPage(TobiiGamingGamesUrl);
        }

        public Task VisitMobalytics()
        {
            return VisitWebPage(MobalyticsUrl);
        }

        public Task VisitPrivacyPolicy()
        {
            return VisitWebPage(PrivacyPolicyUrl);
        }

        /// <summary>
        /// AppVersion is appended unescaped: "1.2.3" gives ".../feedback/et5/?appversion=1.2.3",
        /// and the empty default leaves the parameter blank.
        /// </summary>
        public Task VisitET5FeedbackPage(string AppVersion = "")
        {
            return VisitWebPage(FeedbackUrlET5 + AppVersion);
        }

        public Task VisitAwareFeedbackPage(string AppVersion = "")
        {
            return VisitWebPage(FeedbackUrlAware + AppVersion);
        }

        public Task VisitHorizonFeedbackPage(string AppVersion = "")
        {
            return VisitWebPage(FeedbackUrlHorizon + AppVersion);
        }

        public Task VisitHorizonLiteFeedbackPage(string AppVersion = "")
        {
            return VisitWebPage(FeedbackUrlHorizonLite + AppVersion);
        }

        public Task VisitAvatarCreationPage()
        {
            return VisitWebPage("https://tobii.readyplayer.me");
        }

        /// <summary>
        /// Any failure to resolve or open the file is logged as an error and swallowed, and the
        /// bool result of the launch is discarded.
        /// </summary>
        public async Task ShowEulaAsync()
        {
            var uri = GetEulaPath();

            try
            {
                StorageFile file = await StorageFile.GetFileFromApplicationUriAsync(uri);

                await UWPLauncher.LaunchFileAsync(file);
            }
            catch (Exception e)
            {
                this.LogError($"Help page: cannot open EULA (path={uri})", e);
            }
        }

        private Uri GetEulaPath()
        {
            // Only an exact "zh-CN" UI culture name selects the CN file; "zh-TW" or plain "zh" get
            // the default PDF.
            var cultureInfo = CultureInfo.CurrentUICulture;

            string eulaFileName =
                cultureInfo.Name == "zh-CN"
                ? "Tobii Eye Tracking End-User License and Use Agreement - CN"
                : "Tobii Eye Tracking End-User License and Use Agreement";

            // The path is package-relative, for example ".../Docs/Tobii Eye Tracking End-User
            // License and Use Agreement - CN.pdf" under zh-CN.
            return new Uri($"ms-appx:///Tobii.EyeTracking.Portal.WPF/Docs/{eulaFileName}.pdf");
        }

        /// <summary>
        /// Process.Start runs on the thread pool so the caller is not blocked, and the returned
        /// task completes once the start attempt ends.
        /// </summary>
        public Task VisitWebPage(string url)
        {

            return Task.Run(() =>
            {
                try
                {
                    // Process.Start can return null when no new process is started, hence the
                    // null-conditional Dispose, which releases the Process object without closing
                    // what was opened.
                    Process.Start(url)?.Dispose();
                }
                catch (Exception e)
                {
                    // Exceptions are logged as warnings, so a failed launch does not fault the
                    // returned task.
                    this.LogWarning($"Cannot launch web page {url}", e);
                }
            });
        }
    }
}
