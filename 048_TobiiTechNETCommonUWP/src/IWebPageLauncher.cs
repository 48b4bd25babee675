/*
 * Declares an asynchronous contract for opening web destinations from a UWP app. Fixed
 * destinations each have a parameterless method, the feedback pages take an app version string,
 * and VisitWebPage accepts any address.
 */
using System.Threading.Tasks;
using Windows.System;

namespace Tobii.Tech.NETCommon.UWP
{
    public interface IWebPageLauncher
    {
        Task VisitHelpCenter();

        Task VisitDiscord();

        Task VisitGameHubDownload();

        Task VisitCyberelAcademy();

        Task VisitMobalytics();

        Task VisitTobiiGhost();

        Task VisitTobiiGhostDownload();

        Task VisitTobiiGhostLearnMore();

        Task VisitTobiiGhostHelp();

        Task VisitTobiiGamingGames();

        Task VisitPrivacyPolicy();

        Task VisitET5FeedbackPage(string appVersion);

        Task VisitAwareFeedbackPage(string appVersion);

        Task VisitHorizonFeedbackPage(string appVersion);

        Task VisitHorizonLiteFeedbackPage(string appVersion);

        Task VisitAvatarCreationPage();

        Task ShowEulaAsync();

        /// <summary>
        /// Callers choose the address here, while every other member takes no address.
        /// </summary>
        Task VisitWebPage(string url);
    }
}
