using Frontend.Domain;
using Tobii.Bundle.Frontend.UI.Common.Localization;

namespace Frontend.ViewModels.Helpers
{
    /// <summary>
    /// Page texts from the language resources. {0} in a text is the product title and {1} a
    /// progress percentage; texts that differ by guide action have one resource per action, and
    /// DoNothing uses the Install one.
    /// </summary>
    public class TextHelper
    {
        private readonly InstallerGuideActions _action;

        public TextHelper() : this(InstallerGuideActions.DoNothing)
        {
        }

        public TextHelper(InstallerGuideActions action)
        {
            _action = action;
        }

        public static string ProductTitle { get; set; }

        public string GetStartStartButtonText() => Text("Start_Button");
        public string GetLicenseAgreeText() => Text("License_Agree");
        public string GetLicenseNextButtonText() => Text("License_NextButton");
        public string GetAlreadyInstalledPrimaryHeading() => Text("AlreadyInstalled_Heading");
        public string GetAlreadyInstalledBodyText() => Text("AlreadyInstalled_Body");
        public string GetAlreadyInstalledCloseButton() => Text("AlreadyInstalled_CloseButton");
        public string GetConfirmUninstallPrimaryHeading() => Text("ConfirmUninstall_Heading");
        public string GetConfirmUninstallBodyText() => Text("ConfirmUninstall_Body");
        public string GetConfirmUninstallCancelButton() => Text("ConfirmUninstall_CancelButton");
        public string GetConfirmUninstallUninstallButton() => Text("ConfirmUninstall_UninstallButton");
        public string GetErrorPrimaryHeading() => Text("Error_Heading");
        public string GetErrorSupportButton() => Text("Error_SupportButton");
        public string GetAfterInstallPrimaryHeading() => Text("AfterInstall_Heading");
        public string GetAfterInstallBodyText() => Text("AfterInstall_Body");
        public string GetRollbackStatusText(int progress) => Text("RollbackStatus", progress);
        public string GetSuccessMessageText() => Text("Success_Message");
        public string GetSuccessEndInstallationButtonText() => Text("Success_EndButton");
        public string GetRestartRequiredHeader() => Text("RestartRequired_Header");
        public string GetRestartRequiredMessageText() => Text("RestartRequired_Message");
        public string GetRestartingHeader() => Text("Restarting_Header");
        public string GetRestartingMessageText() => Text("Restarting_Message");

        public string GetPreparingHeader() => ActionText("PreparingHeader");
        public string GetInProgressHeader() => ActionText("InProgressHeader");
        public string GetProgressStatusText(int progress) => ActionText("ProgressStatus", progress);
        public string GetSuccessHeader() => ActionText("SuccessHeader");
        public string GetErrorPageText() => ActionText("ErrorPage");

        private string ActionText(string name, int progress = 0)
        {
            var action = _action == InstallerGuideActions.DoNothing ? InstallerGuideActions.Install : _action;
            return Text(name + "_" + action, progress);
        }

        private static string Text(string name, int progress = 0)
        {
            return string.Format(LanguageResources.GetString(name) ?? name, ProductTitle, progress);
        }
    }
}
