using System;
using System.Collections.Generic;

namespace ZalreRia.EyeAssist.Bootstrapper.Installation
{
	public interface IInstallationRunner
	{
		event EventHandler<InstallEventArgs> InstallStarted;

		event EventHandler<InstallProcessStartedEventArgs> InstallProcessStarted;

		event EventHandler<InstallEventArgs> InstallCancelled;

		event EventHandler<InstallEventArgs> InstallCompleted;

		event EventHandler<ProgressEventArgs> ProgressChanged;

		event EventHandler<InstallerFileNotFoundEventArgs> InstallerFileNotFound;

		event EventHandler<EventArgs> InstallationIncomplete;

		event EventHandler<EventArgs> WindowsInstallerServiceBusy;

		event EventHandler<EventArgs> CancelInstallationWindowsInstallerServiceBusyTimeout;

		event EventHandler<WaitingForProcessToExitEventArgs> WaitingForProcessToExit;

		bool HasError { get; }

		/// <summary>
		/// Exit code and process details of each installer that failed.
		/// </summary>
		List<KeyValuePair<int, string>> Errors { get; }

		double CurrentProgress { get; }

		void StartInstallationProcess();

		void CancelInstallationProcess();
	}
}
