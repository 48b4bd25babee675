/*
 * Maps the installation process's steps onto three progress rows, one per phase, and drives
 * navigation once the process ends. Process events switch a row's InProgress, Failed or Completed
 * flags: a row starts on the first step of its phase and completes on the last. Phases with no
 * steps are completed up front or as soon as the preceding phase ends. Entering the state starts
 * the process and blocks closing; success moves forward and failure jumps to the error view.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Briteza.Bundle.Models.Installation;
using Briteza.Bundle.Models.Installation.EventArgs;
using Briteza.Bundle.Models.Installation.Steps;
using Briteza.Bundle.Models.Installation.Steps.EventArgs;
using Briteza.Bundle.ViewModels.Navigation;

namespace Briteza.Bundle.ViewModels
{
	public class InstallationProcessViewModel : StateViewModelBase
	{
		private readonly IInstallationProcess _installationProcess;
		private readonly ProgressViewModel _preparingStepProgressViewModel;
		private readonly ProgressViewModel _installingStepProgressViewModel;
		private readonly ProgressViewModel _finalizingStepProgressViewModel;
		private bool _installationFailed;
		private ObservableCollection<ProgressViewModel> _steps;

		public InstallationProcessViewModel(IInstallationProcess installationProcess)
		{
			_installationProcess = installationProcess;
			// Each row is labelled with a key such as "InstallationPhase.Preparing", built from
			// the enum's name and value.
			_preparingStepProgressViewModel = new ProgressViewModel($"{nameof(InstallationPhase)}.{InstallationPhase.Preparing}");
			_installingStepProgressViewModel = new ProgressViewModel($"{nameof(InstallationPhase)}.{InstallationPhase.Installing}");
			_finalizingStepProgressViewModel = new ProgressViewModel($"{nameof(InstallationPhase)}.{InstallationPhase.Finalizing}");
			Steps = new ObservableCollection<ProgressViewModel>
			{
				_preparingStepProgressViewModel,
				_installingStepProgressViewModel,
				_finalizingStepProgressViewModel
			};

			// Handlers are attached only here and detached in OnExited, so after leaving the state
			// this instance ignores further process events.
			_installationProcess.Progress += OnInstallationProcessProgress;
			_installationProcess.Completed += OnInstallationProcessCompleted;
			_installationProcess.Failed += InstallationProcessOnFailed;
			_installationProcess.StepFailed += OnInstallationStepFailed;
			_installationProcess.StepCompleted += OnInstallationStepCompleted;
		}

		public ObservableCollection<ProgressViewModel> Steps
		{
			get => _steps;
			private set
			{
				_steps = value;
				RaisePropertyChanged(nameof(Steps));
			}
		}

		public bool InstallationFailed
		{
			get => _installationFailed;
			private set
			{
				_installationFailed = value;
				RaisePropertyChanged(nameof(InstallationFailed));
			}
		}

		public override void OnEntered()
		{
			base.OnEntered();

			// With no Preparing steps that row is completed at once, and Installing is checked
			// only in that case, because otherwise the last Preparing step's completion handles an
			// empty Installing phase.
			if (_installationProcess.Steps.All(step => step.Phase != InstallationPhase.Preparing))
			{
				SetCompleted(_preparingStepProgressViewModel);

				if (_installationProcess.Steps.All(step => step.Phase != InstallationPhase.Installing))
				{
					SetCompleted(_installingStepProgressViewModel);
				}
			}

			IsCloseEnabled = false;

			// The process starts one second after entering, from a continuation of Task.Delay
			// rather than inside OnEntered itself.
			Task.Delay(1000).ContinueWith(_ => _installationProcess.Start());
		}

		public override void OnExited()
		{
			base.OnExited();

			_installationProcess.Progress -= OnInstallationProcessProgress;
			_installationProcess.Completed -= OnInstallationProcessCompleted;
			_installationProcess.Failed -= InstallationProcessOnFailed;
			_installationProcess.StepFailed -= OnInstallationStepFailed;
			_installationProcess.StepCompleted -= OnInstallationStepCompleted;

			IsCloseEnabled = true;
		}

		private void OnInstallationProcessProgress(object sender, InstallationProcessProgressEventArgs e)
		{
			// Only the first step of a phase switches its row to in progress; with steps P1, P2,
			// I1, progress from P2 leaves the preparing row as it is.
			if (e.Step.Phase == InstallationPhase.Preparing)
			{
				if (e.Step == _installationProcess.Steps.First(step => step.Phase == InstallationPhase.Preparing))
				{
					SetInProgress(_preparingStepProgressViewModel);
				}
			}
			else if (e.Step.Phase == InstallationPhase.Installing)
			{
				if (e.Step == _installationProcess.Steps.First(step => step.Phase == InstallationPhase.Installing))
				{
					SetInProgress(_installingStepProgressViewModel);
				}
			}
			else if (e.Step.Phase == InstallationPhase.Finalizing)
			{
				if (e.Step == _installationProcess.Steps.First(step => step.Phase == InstallationPhase.Finalizing))
				{
					SetInProgress(_finalizingStepProgressViewModel);
				}
			}
		}

		/// <summary>
		/// A failing step marks only its own phase's row failed; navigation to the error view comes
		/// from the process-level Failed event.
		/// </summary>
		private void OnInstallationStepFailed(object sender, InstallationStepFailedEventArgs e)
		{
			if (e.Step.Phase == InstallationPhase.Preparing)
			{
				SetFailed(_preparingStepProgressViewModel);
			}
			else if (e.Step.Phase == InstallationPhase.Installing)
			{
				SetFailed(_installingStepProgressViewModel);
			}
			else if (e.Step.Phase == InstallationPhase.Finalizing)
			{
				SetFailed(_finalizingStepProgressViewModel);
			}

			InstallationFailed = true;

			IsCloseEnabled = true;
		}

		private void OnInstallationStepCompleted(object sender, InstallationStepCompletedEventArgs e)
		{
			// A row completes only on the last step of its phase, so with P1, P2 the preparing row
			// stays in progress after P1 finishes.
			if (e.Step.Phase == InstallationPhase.Preparing)
			{
				if (e.Step == _installationProcess.Steps.Last(step => step.Phase == InstallationPhase.Preparing))
				{
					SetCompleted(_preparingStepProgressViewModel);
				}
			}
			else if (e.Step.Phase == InstallationPhase.Installing)
			{
				if (e.Step == _installationProcess.Steps.Last(step => step.Phase == InstallationPhase.Installing))
				{
					SetCompleted(_installingStepProgressViewModel);
				}
			}
			else if (e.Step.Phase == InstallationPhase.Finalizing)
			{
				if (e.Step == _installationProcess.Steps.Last(step => step.Phase == InstallationPhase.Finalizing))
				{
					SetCompleted(_finalizingStepProgressViewModel);
				}
			}

			// LastOrDefault allows for there being no Preparing steps at all; when the last
			// Preparing step finishes and no Installing steps exist, the installing row is
			// completed here, so for steps P1, F1 completing P1 ticks both rows.
			if (e.Step == _installationProcess.Steps.LastOrDefault(step => step.Phase == InstallationPhase.Preparing))
			{
				if (_installationProcess.Steps.All(step => step.Phase != InstallationPhase.Installing))
				{
					SetCompleted(_installingStepProgressViewModel);
				}
			}
		}

		private void OnInstallationProcessCompleted(object sender, InstallationProcessCompletedEventArgs e)
		{
			// When the step carried by the completion event is not a Finalizing step, the
			// finalizing row is completed here instead of by OnInstallationStepCompleted.
			if (e.Step.Phase != InstallationPhase.Finalizing)
			{
				SetCompleted(_finalizingStepProgressViewModel);
			}

			IsCloseEnabled = true;

			// The forward transition runs after a 500 ms pause.
			Task.Delay(500).ContinueWith(_ => TransitionForwardCommand.Execute(null));
		}

		private void InstallationProcessOnFailed(object sender, InstallationProcessFailedEventArgs e)
		{
			IsCloseEnabled = true;

			// Failure navigates by name to the state called "ErrorView" after 500 ms.
			Task.Delay(500).ContinueWith(_ => TransitionToCommand.Execute("ErrorView"));
		}

		/// <summary>
		/// These three setters keep exactly one of InProgress, Failed and Completed true on a row.
		/// </summary>
		private void SetInProgress(ProgressViewModel progressViewModel)
		{
			progressViewModel.InProgress = true;
			progressViewModel.Failed = false;
			progressViewModel.Completed = false;
		}

		private void SetFailed(ProgressViewModel progressViewModel)
		{
			progressViewModel.InProgress = false;
			progressViewModel.Failed = true;
			progressViewModel.Completed = false;
		}

		private void SetCompleted(ProgressViewModel progressViewModel)
		{
			progressViewModel.InProgress = false;
			progressViewModel.Failed = false;
			progressViewModel.Completed = true;
		}
	}
}
