/*
 * Shows a Windows toast notification with a title, a message, a logo image and protocol launch
 * arguments, and passes its activation, dismissal and failure events to handlers the caller
 * supplies. Before showing the toast, ShowToaster copies notification settings from the legacy app
 * id subkey of the current user's notification settings when the current id has none. It then
 * reads those settings and logs when the banner is disabled or hidden during screen duplication.
 * These checks only log, and the toast is shown in every case.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Security;
using Windows.Data.Xml.Dom;
using Windows.Foundation;
using Windows.UI.Notifications;
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.EyeX.Interaction.Core.Win32;

namespace Tobii.EyeX.Interaction.Core.Utils
{
    public static class ToastHelper
    {
        /// <summary>
        /// The registry subkey name under the notification settings; it matches the id the notifier
        /// is created with in ShowToaster.
        /// </summary>
        private const string APP_ID = "Tobii";
        private const string LEGACY_APP_ID = "Tobii Eye Tracking";
        private const string ToastSettingsRegistryNode = @"Software\Microsoft\Windows\CurrentVersion\Notifications\Settings";
        private const string ShowBannerSetting = "ShowBanner";
        private const string SupressToastWhileDuplicating = "NOC_GLOBAL_SETTING_SUPRESS_TOASTS_WHILE_DUPLICATING";

        /// <summary>
        /// Empty until the first ShowToaster call fills it with the entry assembly's directory,
        /// which later calls reuse.
        /// </summary>
        private static string executablePath = "";

        /// <summary>
        ///  To ensure notifications provide fast, reliable and predictable behavior, they no longer deliver payload to app, but instead deliver payload back to the system.
        ///  https://developer.microsoft.com/en-us/windows/blog/improvements-to-toaster-notifications-in-the-windows-10-fall-creators-update
        /// 
        ///  To handle clicks on the toast the notification needs a ProtocolActivationUri, it is used because the toast is a global thingy (since it lives outside the 
        ///  TrayTool application) Windows won't be able to figure out which (of the Tobii instances to launch).
        ///  
        ///  More information on protocol activation:
        ///  https://msdn.microsoft.com/en-us/windows/uwp/launch-resume/handle-uri-activation
        ///  https://msdn.microsoft.com/en-us/windows/uwp/launch-resume/launch-default-app
        /// </summary>
        /// <param name="title"></param>
        /// <param name="message"></param>
        /// <param name="activatedHandler">Handles toast when clicked on</param>
        /// <param name="dismissedHandler">Handles if toast is dismissed</param>
        /// <param name="failedHandler">Handles if actions failed</param>
        public static void ShowToaster(string title, string message, Action<string> logHandler, Action<string> activatedHandler,
            Action<ToastDismissalReason, string> dismissedHandler, Action<Exception> failedHandler, string arguments)
        {
            const string appID = "Tobii";

            if (string.IsNullOrEmpty(executablePath))
            {
                executablePath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            }

            // This id has the same value as APP_ID, which ties the notifier to the registry
            // settings read below.
            ToastNotifier ToastNotifier = ToastNotificationManager.CreateToastNotifier(appID);

            // This template supplies two text elements and one image element, which the indexed
            // accesses below rely on.
            XmlDocument toastXml = ToastNotificationManager.GetTemplateContent(ToastTemplateType.ToastImageAndText02);
            IXmlNode toastNode = toastXml.SelectSingleNode("//toast");

            XmlAttribute launchAttribute = toastXml.CreateAttribute("launch");
            // The value is the protocol prefix plus the caller's arguments; the handlers strip the
            // prefix with GetArgumentsFromProtocolUrl to give the callers back the plain
            // arguments.
            launchAttribute.Value = ProtocolLaunchExtensions.UrlProtocol + arguments;
            toastNode.Attributes.SetNamedItem(launchAttribute);

            XmlAttribute activationAttribute = toastXml.CreateAttribute("activationType");
            activationAttribute.Value = "protocol";
            toastNode.Attributes.SetNamedItem(activationAttribute);

            XmlNodeList toastTextElements = toastXml.GetElementsByTagName("text");
            toastTextElements[0].AppendChild(toastXml.CreateTextNode(title));
            toastTextElements[1].AppendChild(toastXml.CreateTextNode(message));

            string imagePath = "file:///" + executablePath + @"\IconImages\tobiiLogoBox.png";
            XmlNodeList imageElements = toastXml.GetElementsByTagName("image");
            IXmlNode toastImageAttribute = imageElements[0].Attributes.GetNamedItem("src");
            // The src attribute is only updated if the template already has one.
            if (toastImageAttribute != null)
                toastImageAttribute.NodeValue = imagePath;

            XmlAttribute placementAttribute = toastXml.CreateAttribute("placement");
            // Shows the image in place of the app logo.
            placementAttribute.Value = "appLogoOverride";
            imageElements[0].Attributes.SetNamedItem(placementAttribute);

            ToastNotification toast = new ToastNotification(toastXml);

            toast.Activated += (ToastNotification sender, object e) =>
            {
                ToastActivatedEventArgs args = (ToastActivatedEventArgs) e;
                // On activation Windows passes the launch attribute value as the event's
                // arguments.
                activatedHandler(args.Arguments.GetArgumentsFromProtocolUrl());
            };
            toast.Dismissed += (ToastNotification sender, ToastDismissedEventArgs args) =>
            {
                // A dismissal carries no arguments, so they are read back from the toast's own
                // launch attribute; when that attribute is absent, the dismissed handler is not
                // called.
                IXmlNode launchValue = sender.Content.SelectSingleNode("//toast")?.Attributes.GetNamedItem("launch");
                if (launchValue != null)
                {
                    string arguments2 = launchValue.NodeValue.ToString();
                    dismissedHandler(args.Reason, arguments2.GetArgumentsFromProtocolUrl());
                }
            };
            // The failure handler receives the error code as an Exception.
            toast.Failed += (ToastNotification sender, ToastFailedEventArgs args) => failedHandler(args.ErrorCode);

            // The toast expires three days after this call.
            toast.ExpirationTime = DateTimeOffset.Now.AddDays(3);
            // The migration runs first, so the banner check reads settings already copied to the
            // current id.
            HandleLegacyNotificationSettings();
            CheckIfNotificationWillShowOnDesktop(logHandler);
            ToastNotifier.Show(toast);
        }

        private static void CheckIfNotificationWillShowOnDesktop(Action<string> logHandler)
        {
            using (var registryHelper = new RegistryHelper(Microsoft.Win32.RegistryHive.CurrentUser,
                ToastSettingsRegistryNode + @"\" + APP_ID))
            {
                // ReadKey gives null when the subkey or value is absent, and then nothing is
                // logged; only a stored 0 logs.
                int? showBannerSetting = registryHelper.ReadKey<int?>(ShowBannerSetting);
                if (showBannerSetting != null)
                {
                    if (showBannerSetting == 0)
                    {
                        logHandler("Toast notifications banner will not be shown on the desktop since it is disabled");
                    }
                }
            }

            using (var registryHelper = new RegistryHelper(Microsoft.Win32.RegistryHive.CurrentUser,
                ToastSettingsRegistryNode))
            {
                var isDuplicated = DisplaySettingsInfo.IsDisplayDuplicated();
                
                int? supprimToastWhileDuplicating = registryHelper.ReadKey<int?>(SupressToastWhileDuplicating);
                // Only a stored 1 counts as suppressed; a missing value or any other number does
                // not.
                bool suppressed = supprimToastWhileDuplicating != null ? supprimToastWhileDuplicating == 1 : false;

                if (suppressed && isDuplicated)
                {
                    logHandler("Toast notifications banner will not be shown on the desktop because the screen is duplicated and displaying toasts in this mode is suppressed by - Hide notifications when I'm duplicating my screen - setting");
                }
            }
        }

        /// <summary>
        /// Due to previous builds of the software is using the wrong AppID, we need to do a cleanup here
        /// to make sure the user is able to see the notifications until a proper fix is provided
        /// </summary>
        private static void HandleLegacyNotificationSettings()
        {
            using (var registryHelper = new RegistryHelper(Microsoft.Win32.RegistryHive.CurrentUser,
                ToastSettingsRegistryNode))
            {
                // An existing subkey for the current id is left untouched, so the user's present
                // settings are never overwritten.
                if (registryHelper.HasSubKey(APP_ID))
                {
                    return;
                }
                else if (registryHelper.HasSubKey(LEGACY_APP_ID))
                {
                    // The values are copied, not moved, so the legacy subkey stays in place.
                    registryHelper.CopySubKeyValues(LEGACY_APP_ID, APP_ID);
                }
            }
        }
    }
}
