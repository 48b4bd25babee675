using System;
using System.IO;
using Briteza.Bundle.Models.Application.Launcher;
using Briteza.Bundle.Models.Installation;
using Briteza.Bundle.Models.Installation.Steps.ExtractResources;
using Briteza.Bundle.Models.Installation.Steps.FileExecution;
using Briteza.Bundle.Models.Installation.Steps.Permissions;
using Briteza.Bundle.Models.Installation.Steps.Prerequisites;
using Briteza.Bundle.Models.Installation.Steps.Unpack;
using Briteza.Bundle.Models.Logging;
using Briteza.Bundle.ViewModels;
using Briteza.Bundle.ViewModels.Calibration;
using Briteza.Bundle.ViewModels.Navigation;
using Briteza.Bundle.Views;
using Briteza.Bundle.Views.Calibration;

namespace Briteza.Bundle.Models.Configuration
{
    /// <summary>
    /// What this bundle installs and where: its folders, its installation steps and the order of
    /// its wizard views.
    /// </summary>
    public static class Config
    {
        public static class Paths
        {
            /// <summary>Where the embedded payloads are extracted; deleted on exit.</summary>
            public static string BundleResourcesFolderPath { get; set; }

            public static string BundleLogsFolderPath { get; set; }

            public static string BundleLogFilePath { get; set; }

            /// <summary>The installed application's folder.</summary>
            public static string EyeAssistFolderPath { get; set; }

            /// <summary>The application's shared data, which the packages are unpacked into.</summary>
            public static string EyeAssistDataFolderPath { get; set; }
        }

        public static void ConfigurePaths()
        {
            var commonData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            Paths.BundleResourcesFolderPath = Path.Combine(Path.GetTempPath(), "Briteza.Bundle_" + Constants.BundleId);
            Paths.BundleLogsFolderPath = Path.Combine(commonData, "Briteza", "Bundle", "Logs");
            Paths.BundleLogFilePath = Path.Combine(Paths.BundleLogsFolderPath, $"Bundle_{DateTime.Now:yyyyMMdd_HHmmss}.log");
            Paths.EyeAssistFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Tobii", "EyeAssist");
            Paths.EyeAssistDataFolderPath = Path.Combine(commonData, "Tobii", "EyeAssist");
        }

        /// <summary>
        /// Checks the machine, extracts the payloads, installs every .msi and .exe among them,
        /// unpacks every .zip into the data folder and opens that folder to all users.
        /// </summary>
        public static void ConfigureInstallationProcess(ILogger logger, IInstallationProcess installationProcess)
        {
            installationProcess.AddStep(new CheckCpuIsArmInstallationStep(logger, true));
            installationProcess.AddStep(new CheckProhibitedAppsInstallationStep(logger));
            installationProcess.AddStep(new ExtractResourcesInstallationStep(logger));
            installationProcess.AddStep(new FileExecutionInstallationStep(logger));
            installationProcess.AddStep(new UnpackInstallationStep(logger, InstallationPhase.Installing, "*.zip",
                                                                   Paths.EyeAssistDataFolderPath, false));
            installationProcess.AddStep(new GiveFullPermissionsToAllUsersInstallationStep(logger, InstallationPhase.Finalizing,
                                                                                          Paths.EyeAssistDataFolderPath, true));
        }

        /// <summary>
        /// Start, installation, calibration and finish in order; the error view is reached by name
        /// only. The navigator is left on the first view.
        /// </summary>
        public static void ConfigureNavigator(ILogger logger, INavigator navigator, IInstallationProcess installationProcess,
                                              IApplicationLauncher applicationLauncher)
        {
            navigator.AddView(new StartView(), new StartViewModel());
            navigator.AddView(new InstallationProcessView(), new InstallationProcessViewModel(installationProcess));
            navigator.AddView(new CalibrationView(), new CalibrationViewModel(logger));
            navigator.AddView(new FinishView(), new FinishViewModel(applicationLauncher));
            navigator.AddView(new ErrorView(), new ErrorViewModel(installationProcess));

            navigator.SetTransitionOrder(new[]
            {
                nameof(StartView),
                nameof(InstallationProcessView),
                nameof(CalibrationView),
                nameof(FinishView)
            });
            navigator.TransitionForward();
        }
    }
}
