/*
 * Runs the configured installers one after another while driving an estimated progress value and
 * raising events for the UI. StartInstallationProcess builds the ordered queue through
 * InstallProcessesCollector and passes CreateProcess as the factory, so every process reports its
 * exit back here. StartNextProcess starts the head of the queue. That process's Exited handler
 * records failures and queues StartNextProcessInBackground on the thread pool, which calls
 * StartNextProcess again, so installers run in queue order. A BackgroundWorker from BeginProgress
 * moves the progress forward between these steps, up to a ceiling set per installer, and clearing
 * IsInstalling stops the chain.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using ZalreRia.EyeAssist.Bootstrapper.Configuration;
using ZalreRia.EyeAssist.Bootstrapper.Services;
using Application = System.Windows.Application;
using EventWaitHandle = System.Threading.EventWaitHandle;
using Path = System.IO.Path;

namespace ZalreRia.EyeAssist.Bootstrapper.Installation
{
	public class InstallationRunner : IInstallationRunner
	{
		/// <summary>
		/// Queue of entries still to start, already in prerequisite order from the collector;
		/// StartNextProcess removes the head just before starting it.
		/// </summary>
		private readonly List<KeyValuePair<FileElement, Process>> _installProcessList = new List<KeyValuePair<FileElement, Process>>();
		/// <summary>
		/// One entry per failed installer: its exit code and the text from GetProcessInformation;
		/// filled only by OnCurrentInstallProcessExited.
		/// </summary>
		private readonly List<KeyValuePair<int, string>> _errors = new List<KeyValuePair<int, string>>();
		/// <summary>
		/// Amount the progress worker adds to the progress on each loop iteration, so the bar
		/// creeps forward between installer starts.
		/// </summary>
		private readonly double _writeSpeed;
		/// <summary>
		/// Accumulated step, in percentage points, between two posts of CurrentProgress to the UI
		/// dispatcher; it accumulates even while the ceiling holds the value back.
		/// </summary>
		private readonly double _progressbarResolution;
		private readonly ILogService _logService;

		/// <summary>
		/// Sum of RelativeSize of the entries already started; together with _totalInstallSize it
		/// gives the percentage at which the next installer begins.
		/// </summary>
		private int _installedSize;
		/// <summary>
		/// Copied from the collector, which adds RelativeSize once per created process, so an
		/// element with an uninstall step counts twice; zero skips progress updates.
		/// </summary>
		private int _totalInstallSize;
		/// <summary>
		/// Last process started; CancelInstallationProcess kills it if it is still running.
		/// </summary>
		private Process _currentInstallProcess;
		private double _maxAutomaticallySteppedProgress; // The point to which the progress bar is allowed to push towards automatically
		/// <summary>
		/// Backing field that the worker increments directly without raising ProgressChanged; only
		/// the CurrentProgress setter notifies.
		/// </summary>
		private double _currentProgress;

		/// <summary>
		/// Set by CancelInstallationProcess and cleared by the progress worker when it leaves its
		/// loop.
		/// </summary>
		private bool _isCancellationPending;

		/// <summary>
		/// Kept after queue generation so GetProcessInformation can look up processes already
		/// removed from _installProcessList.
		/// </summary>
		private InstallProcessesCollector _installProcessesCollector;

		public InstallationRunner( ILogService logService )
		{
			_logService = logService;
			_writeSpeed = 0.000000005f;
			_progressbarResolution = 0.5;
		}

		public event EventHandler<InstallEventArgs> InstallStarted;

		public event EventHandler<InstallProcessStartedEventArgs> InstallProcessStarted;

		public event EventHandler<InstallEventArgs> InstallCancelled;

		public event EventHandler<InstallEventArgs> InstallCompleted;
		
		public event EventHandler<ProgressEventArgs> ProgressChanged;

		public event EventHandler<InstallerFileNotFoundEventArgs> InstallerFileNotFound;

		/// <summary>
		/// Raised when prerequisites cannot be ordered, or when starting a queued process throws on
		/// the thread pool.
		/// </summary>
		public event EventHandler<EventArgs> InstallationIncomplete;

		public event EventHandler<EventArgs> WindowsInstallerServiceBusy;

		public event EventHandler<EventArgs> CancelInstallationWindowsInstallerServiceBusyTimeout;

		public event EventHandler<WaitingForProcessToExitEventArgs> WaitingForProcessToExit;

		public bool IsInstalling { get; private set; }

		/// <summary>
		/// Becomes true when any installer exits with code 3010 and stays true until the next
		/// StartInstallationProcess.
		/// </summary>
		public bool IsRebootRequired { get; private set; }

		public bool HasError
		{
			get { return Errors.Count > 0; }
		}

		public List<KeyValuePair<int, string>> Errors
		{
			get { return _errors; }
		}

		/// <summary>
		/// Setting this raises ProgressChanged on the calling thread: the worker sets it through
		/// the dispatcher at Render priority, while StartNextProcess sets it from whichever thread
		/// runs it.
		/// </summary>
		public double CurrentProgress
		{
			get { return _currentProgress; }
			set
			{
				_currentProgress = value;
				InvokeEventHandler(ProgressChanged, this, new ProgressEventArgs(_currentProgress));
			}
		}

		public void StartInstallationProcess()
		{
			_logService.Info("Initiating installers...");

			_totalInstallSize = 0;
			_installedSize = 0;
			IsInstalling = true;
			IsRebootRequired = false;
			InvokeEventHandler(InstallStarted, this, new InstallEventArgs(IsInstalling));
			BeginProgress();

			FilesCollection filesCollection = FileConfigurationHelper.GetCollectionInFilesSection("InstallationFiles");

			_installProcessesCollector = new InstallProcessesCollector( filesCollection, _logService );

			try
			{
				// The subscription lasts only for GenerateProcesses; the finally block removes it,
				// also when the exception path returns early.
				_installProcessesCollector.InstallerFileNotFound += OnInstallerFileNotFound;
				// A PrerequisitesException is caught below, and the installers are then not started.
				_installProcessesCollector.GenerateProcesses(CreateProcess);

				_totalInstallSize = _installProcessesCollector.TotalInstallSize;
				// Queue the installation processes
				_installProcessList.Clear();
				// Copied rather than shared, so removals from the queue leave the collector's list
				// intact for GetProcessInformation.
				_installProcessList.AddRange(_installProcessesCollector.InstallProcesses);
			}
			catch (PrerequisitesException )
			{
				InvokeEventHandler(InstallationIncomplete, this, EventArgs.Empty);
				return;
			}
			finally
			{
				_installProcessesCollector.InstallerFileNotFound -= OnInstallerFileNotFound;
			}
		
			// Starts only the first installer; the rest follow from each process's Exited event.
			StartNextProcess();
		}
		
		public void CancelInstallationProcess()
		{
			_logService.Info("Cancelling installation runner");

			try
			{
				// Killing the process fires Exited, which queues StartNextProcess again; it starts
				// nothing once IsInstalling is cleared.
				IsInstalling = false;
				if (_currentInstallProcess != null && !_currentInstallProcess.HasExited)
				{
					_currentInstallProcess.Kill();
				}
				_isCancellationPending = true;
				// The worker flag is set after the kill so the progress loop stops; if Kill
				// throws, the error is only logged and this flag and the event are skipped.
				InvokeEventHandler(InstallCancelled, this, new InstallEventArgs(IsInstalling));
			}
			catch (Exception ex)
			{
				_logService.Error("Error in CancelInstallationProcess", ex);
			}
		}

		private static void InvokeEventHandler<THandler>(EventHandler<THandler> handler, object source, THandler eventArgs) where THandler : EventArgs
		{
			var eventHandler = handler;
			if (eventHandler != null)
			{
				eventHandler(source, eventArgs);
			}
		}

		/// <summary>
		/// CreateProcess is used as a factory method by the install processes collector,
		/// to instantiate an installation process
		/// </summary>
		/// <param name="startInfo"></param>
		/// <returns></returns>
		private Process CreateProcess(ProcessStartInfo startInfo)
		{
			// EnableRaisingEvents is needed for Exited to fire, and Exited is what moves the queue
			// forward.
			var process = new Process
			              	{
			              		EnableRaisingEvents = true
			              	};
			process.Exited += OnCurrentInstallProcessExited;
			// Forced off for every installer process, whatever the start info came with.
			startInfo.UseShellExecute = false;
			process.StartInfo = startInfo;
			return process;
		}

		private void OnInstallerFileNotFound(object sender, InstallerFileNotFoundEventArgs e)
		{
			InvokeEventHandler(InstallerFileNotFound, this, e);
		}

		/// <summary>
		/// Either finishes the run when the queue is empty, or waits for the Windows Installer
		/// mutex and for any process that must be closed, then removes and starts the head entry.
		/// Exceptions are logged and rethrown; the background caller turns them into
		/// InstallationIncomplete.
		/// </summary>
		private void StartNextProcess()
		{
			try
			{
				if (!IsInstalling)
				{
					return;
				}
				// Reached after the last installer exits or when nothing was queued;
				// SetProgressDone pushes progress to 100, which also ends the worker loop.
				if (_installProcessList.Count == 0)
				{
					SetProgressDone();
					IsInstalling = false;
					InvokeEventHandler(InstallCompleted, this, new InstallEventArgs(IsInstalling));
					return;
				}
				var installUtils = new InstallUtils(_logService);
				// A one-second check comes first; only when it fails is
				// WindowsInstallerServiceBusy raised and a second wait of up to 30 minutes made.
				if (!installUtils.WaitUntilWindowsInstallerServiceIsAvailable(new TimeSpan(0, 0, 1)))
				{
					InvokeEventHandler(WindowsInstallerServiceBusy, this, EventArgs.Empty);

					// And wait for 30 minutes
					if (!installUtils.WaitUntilWindowsInstallerServiceIsAvailable(new TimeSpan(0, 30, 0)))
					{
						_logService.Warn("Windows installer did not become available during the timeout, closing program...");
						InvokeEventHandler(CancelInstallationWindowsInstallerServiceBusyTimeout, this, EventArgs.Empty);
						// After cancellation no further process is started.
						CancelInstallationProcess();
						return;
					}
				}
				// Begin with the first file in the process queue
				var currentInstallElement = _installProcessList[0];
				Process installProcess = currentInstallElement.Value;
				FileElement fileElement = currentInstallElement.Key;
				
				// When the required process is running, this checks again on the thread pool after
				// a second, repeating until that process exits; the event is raised on every
				// attempt.
				if (!string.IsNullOrEmpty(fileElement.RequireProcessClosed) && Process.GetProcessesByName(fileElement.RequireProcessClosed).Length != 0)
				{
					_logService.Info(string.Format(CultureInfo.InvariantCulture, 
						"The process {0} is running, the installation of {1} requires it to be closed before continuing",
						fileElement.RequireProcessClosed,
						fileElement.DisplayName));
					InvokeEventHandler(WaitingForProcessToExit, this, new WaitingForProcessToExitEventArgs(fileElement));
					ThreadPool.QueueUserWorkItem(o =>
						{
							Thread.Sleep(new TimeSpan(0, 0, 1));
							StartNextProcessInBackground();
						});
					return;
				}

				// Removed only after the running-process check has passed, so an entry that is
				// being retried stays at the head.
				_installProcessList.RemoveAt(0);

				// Update the shared progress
				int sizeAfterCurrentInstall = fileElement.RelativeSize + _installedSize;
				// Example: with a total of 200, 50 already installed and an element of 50,
				// progress is set to 25, the worker may creep up to 49.9, and _installedSize
				// becomes 100.
				if (_totalInstallSize > 0)
				{
					var oldProgress = (((double) _installedSize)/_totalInstallSize)*100;
					var newProgress = (((double) sizeAfterCurrentInstall)/_totalInstallSize)*100;
					UpdateProgress(oldProgress, newProgress - 0.1);
					_installedSize = sizeAfterCurrentInstall;
				}

				_currentInstallProcess = installProcess;

				if (installProcess != null)
				{
					string startInfo = installProcess.StartInfo.FileName + " " + installProcess.StartInfo.Arguments;
					installProcess.Start();
					InvokeEventHandler(InstallProcessStarted, this, new InstallProcessStartedEventArgs(fileElement));
					_logService.Info("New install process started for \"" + fileElement.DisplayName + "\": " + startInfo);
				}
				else
				{
					_logService.Error("Install process could not be started, was null.");
				}
			}
			catch (Exception ex)
			{
				_logService.Error("Failed to execute installation process.", ex);
				throw;
			}
		}

		/// <summary>
		/// Runs a BackgroundWorker that adds _writeSpeed per iteration, never past the current
		/// ceiling, and posts the value to the UI dispatcher after each _progressbarResolution of
		/// accumulated step; it loops until CurrentProgress reaches 100 or a cancellation flag is
		/// seen.
		/// </summary>
		private void BeginProgress()
		{
			var worker = new BackgroundWorker { WorkerSupportsCancellation = true };
			worker.DoWork +=
				(s, args) =>
					{
						double elapsed = 0.0;
						while (CurrentProgress < 100)
						{
							if (_isCancellationPending || worker.CancellationPending)
							{
								// Cleared here so that a worker started by a later run does not
								// stop at once.
								_isCancellationPending = false;
								args.Cancel = true;
								break;
							}
							_currentProgress += _writeSpeed;
							elapsed += _writeSpeed;

							if (_currentProgress > _maxAutomaticallySteppedProgress)
							{
								// The clamp keeps the estimate just below where the next installer
								// starts until StartNextProcess raises the ceiling.
								_currentProgress = _maxAutomaticallySteppedProgress;
							}
							// Report progress every _progressbarResolution percent step to avoid saturating the progressbar-rendering thread
							// Reporting every step is simply overkill
							if (elapsed >= _progressbarResolution)
							{
								// Subtracting instead of resetting keeps the remainder, so reports
								// stay evenly spaced.
								elapsed = elapsed - _progressbarResolution;
								Application.Current.Dispatcher.BeginInvoke(new Action(() =>
												{
													CurrentProgress = _currentProgress;
												}),
								                              DispatcherPriority.Render);
							}
						}
					};
			worker.RunWorkerAsync();
		}

		/// <summary>
		/// The ceiling is floored at 0 because StartNextProcess passes newProgress − 0.1, which is
		/// −0.1 for a zero-size first element.
		/// </summary>
		private void UpdateProgress(double newCurrentProgress, double newMaxAutmaticallySteppedProgress)
		{
			_maxAutomaticallySteppedProgress = Math.Max(newMaxAutmaticallySteppedProgress, 0);
			CurrentProgress = newCurrentProgress;
		}

		private void SetProgressDone()
		{
			UpdateProgress(100, 100);
		}

		/// <summary>
		/// Any exit code other than 0, 3010 or 1641 is recorded as an error, and 3010 also sets
		/// IsRebootRequired; the next start is queued whatever the outcome, so a failed installer
		/// does not stop the queue.
		/// </summary>
		private void OnCurrentInstallProcessExited(object sender, EventArgs e)
		{
			var thisProcess = sender as Process;
			if (thisProcess != null)
			{
				IsRebootRequired = IsRebootRequired || thisProcess.ExitCode == 3010;
				if (((thisProcess.ExitCode != 0) && (thisProcess.ExitCode != 3010)) && (thisProcess.ExitCode != 1641))
				{
					string processInfo = GetProcessInformation(thisProcess);
					_logService.Error("Installer process exited with code: " + thisProcess.ExitCode + Environment.NewLine + processInfo);
					_errors.Add(new KeyValuePair<int, string>(thisProcess.ExitCode, processInfo));
				}
				else
				{
					_logService.Info("Installer process exited successfully");
				}
			}
			ThreadPool.QueueUserWorkItem(o => StartNextProcessInBackground());
		}

		/// <summary>
		/// Runs on the thread pool, where an exception from StartNextProcess would go unhandled; it
		/// is turned into IsInstalling false and InstallationIncomplete.
		/// </summary>
		private void StartNextProcessInBackground()
		{
			try
			{
				StartNextProcess();
			}
			catch (Exception)
			{
				IsInstalling = false;
				InvokeEventHandler(InstallationIncomplete, this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Matches by process Id against every process the collector built, including ones no
		/// longer queued; it shows the element's configured Arguments, not the expanded ones, and
		/// returns an empty string if nothing matches.
		/// </summary>
		private string GetProcessInformation(Process process)
		{
			foreach (var kvp in _installProcessesCollector.InstallProcesses)
			{
				if (kvp.Value.Id == process.Id)
				{
					var infoBuilder = new System.Text.StringBuilder();
					infoBuilder.Append("Name: ");
					infoBuilder.AppendLine(kvp.Key.DisplayName);
					infoBuilder.Append("Filename : ");
					infoBuilder.AppendLine(kvp.Key.FileName);
					infoBuilder.Append("Arguments: ");
					infoBuilder.AppendLine(kvp.Key.Arguments);
					return infoBuilder.ToString();
				}
			}
			return string.Empty;
		}
	}
}
