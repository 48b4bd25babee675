/*
 * Adapts the shared bootstrapper base to this product by supplying its concrete WPF views and main
 * window. Each override builds one view and sets its DataContext to the view model it is given, so
 * the view's bindings resolve against that model.
 */
using System.Windows;
using System.Windows.Controls;
using ZalreRia.EyeAssist.Bootstrapper;
using ZalreRia.EyeAssist.Bootstrapper.Presentation.ViewModels;
using ZalreRia.EyeAssist.Bootstrapper.Presentation.ViewModels.GuideViewModels;
using ZalreRia.WindowsControl.Bootstrapper.Presentation.Views;
using ZalreRia.WindowsControl.Bootstrapper.Presentation.Views.GuideViews;

namespace ZalreRia.WindowsControl.Bootstrapper
{
	public class App : BootstrapperApp
	{
		/// <summary>
		/// Passes the product's display string, the guide name and the unchanged command-line
		/// arguments to the base constructor.
		/// </summary>
		public App(string[] args)
			: base("Windows Control", "WindowsControlConfigurationGuide", args)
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
