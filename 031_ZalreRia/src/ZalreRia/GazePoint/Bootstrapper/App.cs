/*
 * Builds the Gaze Point installer on top of the shared BootstrapperApp. The constructor passes a
 * display name, a guide name and the command-line arguments to the base class. Each override
 * creates one WPF view (license, installation, finalize or main window) and sets the given view
 * model as its DataContext, so that view's bindings read from that model.
 */
using System.Windows.Controls;
using ZalreRia.EyeAssist.Bootstrapper;
using ZalreRia.EyeAssist.Bootstrapper.Presentation.ViewModels;
using ZalreRia.EyeAssist.Bootstrapper.Presentation.ViewModels.GuideViewModels;

namespace ZalreRia.GazePoint.Bootstrapper
{
    using System.Windows;
    using Bootstrapper.Presentation.Views;
    using GazePoint.Bootstrapper.Presentation.Views.GuideViews;

    public class App : BootstrapperApp
    {
        /// <summary>
        /// The command-line arguments go to the base class unchanged.
        /// </summary>
        public App(string[] args) : base("Gaze Point", "GazePointConfigurationGuide", args)
        {
        }

        protected override UserControl CreateLicenseView(LicenseViewModel licenseViewModel)
        {
            return new LicenseView { DataContext = licenseViewModel };
        }

        protected override UserControl CreateInstallationView(InstallationViewModel installationViewModel)
        {
            return new InstallationView { DataContext = installationViewModel };
        }

        protected override UserControl CreateFinalizeView(FinalizeViewModel finalizeViewModel)
        {
            return new FinalizeView { DataContext = finalizeViewModel };
        }

        protected override Window CreateMainWindow(MainWindowViewModel mainWindowViewModel)
        {
            return new MainWindow { DataContext = mainWindowViewModel };
        }
    }
}
