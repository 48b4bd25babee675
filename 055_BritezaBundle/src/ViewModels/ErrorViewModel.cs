/*
 * Shows why an installation failed and offers two actions: opening the website link and starting
 * the log-collection dialog. The constructor subscribes to the process's Failed event, so the
 * message is filled in whenever that event fires, even before this view is shown, and closing
 * stays enabled.
 */
using System.Diagnostics;
using System.Windows.Input;
using Briteza.Bundle.Models.Installation;
using Briteza.Bundle.Models.Installation.EventArgs;
using Briteza.Bundle.Utils;
using Briteza.Bundle.Utils.Extensions;
using Briteza.Bundle.ViewModels.Navigation;

namespace Briteza.Bundle.ViewModels
{
	public class ErrorViewModel : StateViewModelBase
	{
		private string _errorMessage;

		public ErrorViewModel(IInstallationProcess installationProcess)
		{
			IsCloseEnabled = true;

			LoginCommand = new Command(Login);
			CollectLogsCommand = new Command(CollectLogs);

			installationProcess.Failed += OnInstallationFailed;
		}

		public ICommand LoginCommand { get; }

		public ICommand CollectLogsCommand { get; }

		public string ErrorMessage
		{
			get => _errorMessage;
			private set
			{
				_errorMessage = value;
				RaisePropertyChanged(nameof(ErrorMessage));
			}
		}

		public string WebsiteLink { get; } = "https://www.vendor.example";

		private void Login(object parameter)
		{
			Process.Start(WebsiteLink);
		}

		private void CollectLogs(object parameter)
		{
			LogsCollector.CollectLogsDialog();
		}

		private void OnInstallationFailed(object sender, InstallationProcessFailedEventArgs e)
		{
			// An error code whose numeric value is 5 shows as "[ 5 ] " followed by the text
			// TryFindErrorMessage returns for that code and its data.
			ErrorMessage = $"[ {(int) e.ErrorCode} ] {e.ErrorCode.TryFindErrorMessage(e.ErrorData)}";
		}
	}
}
