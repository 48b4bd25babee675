/*
 * Final-screen state that either launches the installed application or just exits, and both paths
 * end in Application.Current.Shutdown.
 */
using System.Windows;
using System.Windows.Input;
using Briteza.Bundle.Models.Application.Launcher;
using Briteza.Bundle.Utils;
using Briteza.Bundle.ViewModels.Navigation;

namespace Briteza.Bundle.ViewModels
{
	public class FinishViewModel : StateViewModelBase
	{
		private readonly IApplicationLauncher _applicationLauncher;

		public FinishViewModel(IApplicationLauncher applicationLauncher)
		{
			_applicationLauncher = applicationLauncher;

			LaunchCommand = new Command(Launch);
			ShutdownCommand = new Command(Shutdown);
		}

		public ICommand LaunchCommand { get; }

		public ICommand ShutdownCommand { get; }

		private static void Shutdown(object parameter)
		{
			Application.Current.Shutdown();
		}

		private void Launch(object parameter)
		{
			// The launcher runs first, then the installer closes itself through the same Shutdown
			// path.
			_applicationLauncher.Launch();
			Shutdown(parameter);
		}
	}
}
