/*
 * Final guide page that shows either a success view or a failure view, chosen by the runner's
 * HasError, with the recorded exit codes and process details as error text. The three properties
 * read the runner live, so the view refreshes only when InstallCompleted triggers change
 * notifications.
 */
using System.Text;
using System.Windows;
using System.Windows.Input;
using ZalreRia.EyeAssist.Bootstrapper.Installation;

namespace ZalreRia.EyeAssist.Bootstrapper.Presentation.ViewModels.GuideViewModels
{
	public class FinalizeViewModel : PageViewModel
	{
		private readonly IInstallationRunner _installationRunner;

		public FinalizeViewModel(IInstallationRunner installationRunner)
		{
			_installationRunner = installationRunner;
			_installationRunner.InstallCompleted +=
				(sender, args) =>
					{
						NotifyPropertyChanged(() => SuccessVisibility);
						NotifyPropertyChanged(() => FailureVisibility);
						NotifyPropertyChanged(() => ErrorContent);
					};
			CloseCommand = new DelegateCommand(RaiseMoveNext);
		}

		public ICommand CloseCommand { get; set; }

		public Visibility SuccessVisibility
		{
			get { return _installationRunner.HasError ? Visibility.Collapsed : Visibility.Visible; }
		}

		public Visibility FailureVisibility
		{
			get { return _installationRunner.HasError ? Visibility.Visible : Visibility.Collapsed; }
		}

		public string ErrorContent
		{
			get
			{
				// One block per error: the exit code line, the process details, then a blank line;
				// empty when nothing failed.
				var result = new StringBuilder();
				foreach (var error in _installationRunner.Errors)
				{
					result.AppendLine("Error code: " + error.Key);
					result.AppendLine(error.Value);
					result.AppendLine();
				}
				return result.ToString();
			}
		}
	}
}
