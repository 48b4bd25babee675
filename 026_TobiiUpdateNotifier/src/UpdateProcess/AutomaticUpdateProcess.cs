/*
 * Runs one software update cycle. It checks that an installed .NET version falls in the range the
 * update server recommends, asks the server which updates apply to this serial number, downloads
 * the selected ones and checks them with MD5, then installs them one at a time from a queue. At
 * the end it queries the server again to see whether new versions became available. The lists of
 * downloaded, installed and failed software are saved to a state file after each installed item,
 * so that a relaunch (elevated through runas, or after an install) can resume through the flags
 * passed to Begin. Every change of State starts or stops sleep inhibition, refreshes the bound Is*
 * flags and raises StateChanged. The UI-bound collections are changed only on the dispatcher
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Text;
using System.Windows;
using System.Linq;
using Microsoft.Win32;
using Tobii.Cx.Popup.Common.ServiceBase.Contracts;
using Tobii.Cx.Popup.Common.Utilities;
using Tobii.Cx.Popup.Server.Data.DomainModel;
using Tobii.Cx.Popup.Common;
using Tobii.Cx.Popup.Common.Logging;
using Tobii.Cx.Popup.Common.NameProviders;
using Tobii.UpdateNotifier.Presentation;
using Tobii.UpdateNotifier.Presentation.Dialogs;
using Tobii.UpdateNotifier.Wrappers;
using Version = System.Version;

namespace Tobii.UpdateNotifier.UpdateProcess
{
	/// <summary>
	/// Holds the whole state of one update run. Steps are driven partly by callers (Begin,
	/// Download, InstallPreparation, RequestCheckIfDone) and partly by events from the download
	/// manager, the install processes and the power system.
	/// </summary>
	public class AutomaticUpdateProcess : INotifyPropertyChanged, IDisposable
	{
		/// <summary>
		/// Appended to the Run registry value written in Install, so the program started at logon
		/// receives "Automatic" as its argument.
		/// </summary>
		private const string UpdateNotifierAutomaticCommandLineArgument = "Automatic";

		/// <summary>
		/// Static, so every instance shares it. Each finished install process appends its
		/// LogMessage here, and RunQueuedSoftware sends the whole text to DbLog once the queue is
		/// empty.
		/// </summary>
		private static readonly StringBuilder LogStringBuilder = new StringBuilder();

		/// <summary>
		/// Holds 100 only until SetInstallProgress first replaces it with the sum of ProcessCount
		/// over all install processes.
		/// </summary>
		private int _installationSteps = 100;
	    /// <summary>
	    /// Filled from the server in CheckIfUpdateDotNetRecommended and passed on to the .NET
	    /// update dialog.
	    /// </summary>
	    private string _updateNetUrl = string.Empty;
	    /// <summary>
	    /// Values under this Windows key start programs when the user logs on.
	    /// </summary>
	    private const string RunRegistryPath = @"Software\Microsoft\Windows\CurrentVersion\Run";

		/// <summary>
		/// Written only through the State setter, which carries the side effects.
		/// </summary>
		private UpdateProcessState _state;
		/// <summary>
		/// Software the server offered, keyed by Name. It is null until a search or RestoreState
		/// assigns it.
		/// </summary>
		private Dictionary<string, Software> _availableNewSoftware;
		/// <summary>
		/// Starts as a copy of the available software in SearchForUpdates. Download and the resume
		/// after a power event both send its values to the download manager.
		/// </summary>
		private Dictionary<string, Software> _softwareSelectedForDownload;
		private readonly IDownloadManagerWrapper _downloadManager;
		private readonly INameProvider _nameProvider;
		private readonly ISerialNumberProvider _serialNumberProvider;
		private int _currentInstallationStep;
		/// <summary>
		/// Null until CheckIfUpdateDotNetRecommended runs. If the server gives no range, that
		/// method sets a 4.0 to 999.999 fallback.
		/// </summary>
		private DotNetVersionInfoRange _recommendedNetVersionRange;
		/// <summary>
		/// Created stopped (Infinite due time and period). InhibitSleepMode starts and stops it.
		/// </summary>
		private readonly Timer _inhibitSleepTimer;
		private readonly WindowsActivityReporter _windowsActivityReporter;
		/// <summary>
		/// Pending installs. The head stays in the queue while it runs and is removed only when its
		/// SoftwareInstalled event arrives, so SaveState still records it as queued.
		/// </summary>
		private Queue<SoftwareInstallProcess> _softwareInstallQueue;
		/// <summary>
		/// Every install process of this run, kept after the queue empties, so progress totals and
		/// the OS-restart check can sum over all of them.
		/// </summary>
		private List<SoftwareInstallProcess> _softwareInstallList;
		/// <summary>
		/// Both Run-key helpers are created by field initialisers, so they exist even with the
		/// parameterless constructor.
		/// </summary>
		private readonly IRegistryHelper _autostartHelperHklm = WrapperFactory.GetRegistryHelper(RegistryHive.LocalMachine, RunRegistryPath);
		private readonly IRegistryHelper _autostartHelperHkcu = WrapperFactory.GetRegistryHelper(RegistryHive.CurrentUser, RunRegistryPath);
		/// <summary>
		/// Starts unsignalled with a maximum count of 1. CheckIfUpdateDotNetRecommended blocks on
		/// it after showing the .NET dialog, and the dialog is handed this semaphore.
		/// </summary>
		private readonly Semaphore _netDialogClose = new Semaphore(0, 1);
		/// <summary>
		/// These five collections are bound for display. They are changed only through the Add*
		/// helpers, which move the change onto the dispatcher thread.
		/// </summary>
		private readonly ObservableCollection<Software> _downloadedSoftware = new ObservableCollection<Software>();
		private readonly ObservableCollection<Software> _downloadedSoftwareFailure = new ObservableCollection<Software>();
		private readonly ObservableCollection<Software> _installedSoftware = new ObservableCollection<Software>();
		private readonly ObservableCollection<Software> _installedSoftwareFailure = new ObservableCollection<Software>();
		private readonly ObservableCollection<Software> _installedSoftwareFailureReinstall = new ObservableCollection<Software>();

		#region Public methods

	    /// <summary>
	    /// Leaves the name provider, serial provider, download manager, timer and activity reporter
	    /// null. Only members that do not touch them, such as FindUnlockedSoftware, can be used on
	    /// such an instance.
	    /// </summary>
	    public AutomaticUpdateProcess()
		{
		}

		/// <summary>
		/// Wires everything a full run needs. The download manager comes from the wrapper factory
		/// and is built from the same name and serial providers.
		/// </summary>
		public AutomaticUpdateProcess(INameProvider nameProvider, ISerialNumberProvider serialNumberProvider)
		{
			_nameProvider = nameProvider;
			_serialNumberProvider = serialNumberProvider;
			_downloadManager = WrapperFactory.GetDownloadManagerWrapper(_nameProvider, _serialNumberProvider);
			// Download completion arrives only through this event. The handler validates the files
			// and moves the run to DownloadingUpdatesDone.
			_downloadManager.AllDownloadsComplete += OnDownloadManagerAllDownloadsComplete;
			// Created dormant. It first fires once State becomes DownloadingUpdates.
			_inhibitSleepTimer = new Timer(OnInhibitSleepTimerTick, null, Timeout.Infinite, Timeout.Infinite);
			_windowsActivityReporter = new WindowsActivityReporter();
		    
            // SystemEvents is static and keeps a reference to this handler until Close removes it.
            SystemEvents.PowerModeChanged += SystemEventsOnPowerModeChanged;		    
		}

		/// <summary>
		/// Disposing only calls Close, so the two are interchangeable.
		/// </summary>
		public void Dispose()
		{
			Close();
		}

		/// <summary>
		/// Unsubscribes from the static power event and from the download manager, closes the
		/// manager and disposes the sleep timer. The null checks let an instance built with the
		/// parameterless constructor be closed too.
		/// </summary>
		public void Close()
		{
			SystemEvents.PowerModeChanged -= SystemEventsOnPowerModeChanged;

			if (_downloadManager != null)
			{
				_downloadManager.AllDownloadsComplete -= OnDownloadManagerAllDownloadsComplete;
				_downloadManager.Close();
			}

			if (_inhibitSleepTimer != null)
			{
				_inhibitSleepTimer.Dispose();
			}
		}

	    /// <summary>
	    /// Adds directly when already on the UI thread. Otherwise it uses a synchronous Invoke, so
	    /// the item is in the collection before the method returns and later steps, such as the
	    /// Count check in Begin, see it.
	    /// </summary>
	    private void AddDownloadedSoftware(Software software)
		{
			if (Application.Current.Dispatcher.CheckAccess())
			{
				DownloadedSoftware.Add(software);
			}
			else
			{
				Software sw = software;
				Application.Current.Dispatcher.Invoke(() => DownloadedSoftware.Add(sw));
			}
		}

		/// <summary>
		/// Same dispatcher handling as AddDownloadedSoftware, for software whose download failed or
		/// whose MD5 check failed.
		/// </summary>
		private void AddDownloadedSoftwareFailure(Software software)
		{
			if (Application.Current.Dispatcher.CheckAccess())
			{
				DownloadedSoftwareFailure.Add(software);
			}
			else
			{
				Software sw = software;
				Application.Current.Dispatcher.Invoke(() => DownloadedSoftwareFailure.Add(sw));
			}
		}

		/// <summary>
		/// Same dispatcher handling, for software that ended up at the expected version.
		/// </summary>
		private void AddInstalledSoftware(Software software)
		{
			if (Application.Current.Dispatcher.CheckAccess())
			{
				InstalledSoftware.Add(software);
			}
			else
			{
				Software sw = software;
				Application.Current.Dispatcher.Invoke(() => InstalledSoftware.Add(sw));
			}
		}

		/// <summary>
		/// Same dispatcher handling, for software left at a version other than the one being
		/// installed.
		/// </summary>
		private void AddInstalledSoftwareFailure(Software software)
		{
			if (Application.Current.Dispatcher.CheckAccess())
			{
				InstalledSoftwareFailure.Add(software);
			}
			else
			{
				Software sw = software;
				Application.Current.Dispatcher.Invoke(() => InstalledSoftwareFailure.Add(sw));
			}
		}

		/// <summary>
		/// Same dispatcher handling, for software found not installed after a failed install. This
		/// list survives ClearAndSaveState and drives the reinstall path in Begin.
		/// </summary>
		private void AddInstalledSoftwareFailureReinstall(Software software)
		{
			if (Application.Current.Dispatcher.CheckAccess())
			{
				InstalledSoftwareFailureReinstall.Add(software);
			}
			else
			{
				Software sw = software;
				Application.Current.Dispatcher.Invoke(() => InstalledSoftwareFailureReinstall.Add(sw));
			}
		}

		/// <summary>
		/// Delete installer files from previous installations.
		/// </summary>
		private void DeleteOldInstallers()
		{
			foreach (Software software in InstalledSoftware)
			{
				// The call with false gives the folder whose subfolders are enumerated. The call
				// with true gives the one subfolder that is kept for this software.
				string dir = PathsAndConstants.GetUpdateNotifierDownloadFolder(software, false, _nameProvider.UpdateNotifierProductName);
				string currentDownloadFolder = PathsAndConstants.GetUpdateNotifierDownloadFolder(software, true, _nameProvider.UpdateNotifierProductName);

				foreach (string oldDownloadFolder in Directory.GetDirectories(dir))
				{
					if (oldDownloadFolder != currentDownloadFolder)
					{
						try
						{
							// Deletes recursively. IO, access and security errors are swallowed,
							// so one locked folder does not stop the cleanup of the rest.
							Directory.Delete(oldDownloadFolder, true);
						}
						catch (IOException)
						{
							// Ignore.
						}
						catch (UnauthorizedAccessException)
						{
							// Ignore.
						}
						catch (System.Security.SecurityException)
						{
							// Ignore.
						}
					}
				}
			}
		}

		/// <summary>
		/// Reads the state file from the current app data folder. If that file is missing, it uses
		/// the legacy folder instead. Callers check the result for null before using it.
		/// </summary>
		internal State LoadStateFile()
		{
			StateManager sm = new StateManager();
			string filePath = Path.Combine(PathsAndConstants.GetAppDataFolder(_nameProvider.UpdateNotifierProductName),
											PathsAndConstants.UpdateNotifierStateFile);

			if (!File.Exists(filePath))
			{
				filePath = Path.Combine(PathsAndConstants.GetLegacyAppDataFolder(_nameProvider.UpdateNotifierProductName),
										PathsAndConstants.UpdateNotifierStateFile);

			}

			return sm.Load(filePath);
		}

		/// <summary>
		/// Only changes State. The Cancelled case stops sleep inhibition, but the download manager
		/// is not closed here.
		/// </summary>
		public void Cancel()
		{
			State = UpdateProcessState.Cancelled;
		}

		private void FireStateChanged()
		{
			// Sends the value of State at the moment of the call, so handlers see the state just
			// set.
			EventHelper.Fire(StateChanged, this, new ParameterizedEventArgs<UpdateProcessState>(State));
		}

		public event EventHandler<ParameterizedEventArgs<UpdateProcessState>> StateChanged;

		/// <summary>
		/// The setter's order matters: sleep inhibition is adjusted first, then the five Is* flags
		/// are announced, and StateChanged is raised last. For example, setting DownloadingUpdates
		/// starts the 60 second activity timer before any listener reacts.
		/// </summary>
		public UpdateProcessState State
		{
			get
			{
				return _state;
			}
			private set
			{
				_state = value;
								            
				// States not listed here leave the sleep timer as it was. InstallingUpdates, for
				// example, keeps whatever the last download state set.
				switch (_state)
				{
					case UpdateProcessState.DownloadingUpdates:
						InhibitSleepMode(true);
						break;
					case UpdateProcessState.DownloadingUpdatesDone:
						InhibitSleepMode(false);
						break;
					case UpdateProcessState.Cancelled:
						InhibitSleepMode(false);
						break;                        
				}

				NotifyPropertyChanged("IsSearchingForUpdates");
				NotifyPropertyChanged("IsSearchingForUpdatesDone");
				NotifyPropertyChanged("IsDownloading");
				NotifyPropertyChanged("IsInstalling");
				NotifyPropertyChanged("IsWaitingToRestart");

				FireStateChanged();
			}
		}

		public bool IsUpdateAvailable
		{
			get
			{
				// False both before any search (null) and when the search found nothing.
				return _availableNewSoftware != null && _availableNewSoftware.Count > 0;
			}
		}

		/// <summary>
		/// Set to true by any failed server call in this class and never set back to false here.
		/// Done keeps the saved state when it is true.
		/// </summary>
		public bool ConnectionError { get; set; }

		/// <summary>
		/// True if any downloaded item's recommended version asks for an OS restart. Otherwise it
		/// checks whether any install process of this run reported RequiresRestart.
		/// </summary>
		public bool InstallRequiresOsRestart
		{
			get
			{
				bool restart = false;

				if (DownloadedSoftware != null)
				{
					foreach (Software software in DownloadedSoftware)
					{
						if (software.RecommendedVersion != null && software.RecommendedVersion.RequiresOsRestart)
						{
							restart = true;
							break;
						}
					}
				}

				if (!restart &&	_softwareInstallList != null)
				{
					foreach (SoftwareInstallProcess softwareInstallProcess in _softwareInstallList)
					{
						if (softwareInstallProcess.RequiresRestart)
						{
							restart = true;
							break;
						}
					}
				}

				return restart;
			}
		}

		/// <summary>
		/// Looks only at the downloaded software's recommended versions. RunQueuedSoftware uses it
		/// to pick the final state once the queue is empty.
		/// </summary>
		public bool InstallRequiresApplicationRestart
		{
			get
			{
				bool restart = false;

				if (DownloadedSoftware != null)
				{
					foreach (Software software in DownloadedSoftware)
					{
						if (software.RecommendedVersion != null && software.RecommendedVersion.RequiresApplicationRestart)
						{
							restart = true;
							break;
						}
					}
				}

				return restart;
			}	
		}

		/// <summary>
		/// This flag and the four below are derived from State and recomputed on each change,
		/// because the State setter announces all five.
		/// </summary>
		public bool IsSearchingForUpdates
		{
			get
			{
				return State == UpdateProcessState.SearchingForUpdates;
			}
		}

		public bool IsSearchingForUpdatesDone
		{
			get
			{
				return State == UpdateProcessState.SearchingForUpdatesDone;
			}
		}

		public bool IsDownloading
		{
			get
			{
				return State == UpdateProcessState.DownloadingUpdates;
			}
		}

		public bool IsInstalling
		{
			get
			{
				return State == UpdateProcessState.InstallingUpdates;
			}
		}

		public bool IsWaitingToRestart
		{
			get
			{
				return State == UpdateProcessState.InstallingUpdatesDoneRestartRequired;
			}
		}

		/// <summary>
		/// Replaced only as a whole, which raises PropertyChanged for bindings.
		/// </summary>
		public Dictionary<string, Software> AvailableSoftware
		{
			get
			{
				return _availableNewSoftware;
			}
			private set
			{
				_availableNewSoftware = value;
				NotifyPropertyChanged("AvailableSoftware");
			}
		}

		/// <summary>
		/// A separate dictionary from AvailableSoftware, so changing the selection leaves the
		/// available list intact.
		/// </summary>
		public Dictionary<string, Software> SoftwareSelectedForDownload
		{
			get
			{
				return _softwareSelectedForDownload;
			}
			private set
			{
				_softwareSelectedForDownload = value;
				NotifyPropertyChanged("SoftwareSelectedForDownload");
			}
		}

		public ObservableCollection<Software> DownloadedSoftware
		{
			get
			{
				return _downloadedSoftware;
			}
		}

		public ObservableCollection<Software> DownloadedSoftwareFailure
		{
			get
			{
				return _downloadedSoftwareFailure;
			}
		}

		public ObservableCollection<Software> InstalledSoftware
		{
			get
			{
				return _installedSoftware;
			}
		}

		public ObservableCollection<Software> InstalledSoftwareFailure
		{
			get
			{
				return _installedSoftwareFailure;
			}
		}

		public ObservableCollection<Software> InstalledSoftwareFailureReinstall
		{
			get
			{
				return _installedSoftwareFailureReinstall;
			}
		}

		/// <summary>
		/// Exposes the download manager, for example so its progress can be shown.
		/// </summary>
		public IDownloadManagerWrapper DownloadManager
		{
			get
			{
				return _downloadManager;
			}
		}

		/// <summary>
		/// Chooses how to resume from the three restart flags and the saved state. The admin
		/// install flag wins, then the unlocked-software check, then after-install. If no flag is
		/// set, saved queued steps come next, then saved reinstall candidates. Otherwise a fresh
		/// search runs.
		/// </summary>
		public void Begin(bool isRestartAfterInstall, bool isRestartForAdminInstallation, bool isRestartForUnlockedSoftwareCheck)
		{
            // When the machine-wide Run value exists, the per-user Run entry named after the
            // product name is removed.
            if (!string.IsNullOrEmpty(_autostartHelperHklm.ReadKey(_nameProvider.UpdateNotifierRunRegistryValueName)))
			{
                _autostartHelperHkcu.DeleteKey(_nameProvider.UpdateNotifierProductName);
			}

            var state = LoadStateFile();

			// The elevated relaunch goes straight to installing from the restored lists and skips
			// the .NET check.
			if (isRestartForAdminInstallation)
			{
				RestoreState(state);
				InstallPreparation();
			}
			else
			{
			    // Every other path runs the .NET check first, which can block while the .NET
			    // dialog is open.
			    CheckIfUpdateDotNetRecommended();

                if (isRestartForUnlockedSoftwareCheck)
				{
					RestoreState(state);
					CheckIfDone();
				}
				else if (isRestartAfterInstall)
				{
					// Restores the lists so the final screen can show what was installed.
					RestoreState(state);
					State = UpdateProcessState.InstallingUpdatesDone;
				}
				else if (state != null && state.QueuedInstallSteps != null && state.QueuedInstallSteps.Count > 0)
				{
					RestoreState(state);
					State = UpdateProcessState.DownloadingUpdatesDone;
				}
				else if (state != null && state.InstalledSoftwareFailureReinstall != null && state.InstalledSoftwareFailureReinstall.Count > 0)
				{
					// We still have software to (re)install from a previous run of UN.
					var md5 = new Md5Validation();

					// Only reinstall candidates whose downloaded file still exists and still
					// passes the MD5 check are offered again. Any others fall through to a fresh
					// search.
					foreach (var container in state.InstalledSoftwareFailureReinstall)
					{
						string tempPath = container.Object.TempFilePath;

						if (!string.IsNullOrEmpty(tempPath) && File.Exists(tempPath) && md5.ValidateSoftware((Software)container))
						{
							AddDownloadedSoftware((Software)container);
						}
					}

					if (DownloadedSoftware.Count > 0)
					{
						// We have downloaded software that we haven't (re)installed yet.
						State = UpdateProcessState.DownloadingUpdatesDone;
					}
					else
					{
						SearchForUpdates();
					}
				}
				else
				{
					SearchForUpdates();
				}
			}
		}

        /// <summary>
        /// Sets SearchingForUpdates and asks the server for the recommended .NET range and upgrade
        /// URL. If no installed .NET is inside that range, it shows the dialog and blocks until the
        /// semaphore is released. Without a connection it only sets ConnectionError and leaves the
        /// range unset.
        /// </summary>
        private void CheckIfUpdateDotNetRecommended()
		{
			State = UpdateProcessState.SearchingForUpdates;
            Log.InfoFormat("Searching for recommended .NET version.");

            if (Application.CanConnectToUpdateServer())
            {
                using (ISoftwareUpdateInterfaceWrapper softwareUpdateInterface = WrapperFactory.GetSoftwareUpdateInterface())
                {
                    try
                    {
                        _recommendedNetVersionRange = softwareUpdateInterface.GetRecommendedNetVersion();
                        _updateNetUrl = softwareUpdateInterface.GetNetUpgradeUrl();
                        Log.InfoFormat("Server recommends .NET v{0}", _recommendedNetVersionRange);
                    }
                    catch (Exception exc)
                    {
                        // A failed server call is only logged. The range then stays null, and the
                        // fallback below applies.
                        Log.Warn("updateDotNetRecommended error calling GetRecommendedNetVersion/GetNetUpgradeUrl.", exc);
                    }

                    if (_recommendedNetVersionRange != null)
                    {
                        // A null result means no installed .NET version falls in the recommended
                        // range.
                        var bestNetVersion = new DotNetVersionDetector(_recommendedNetVersionRange).GetHighestAcceptedNetVersion();
                        if (bestNetVersion == null)
                        {
                            ShowUpdateDotNetDialog(_recommendedNetVersionRange);

                            _netDialogClose.WaitOne();
                        }
                    }
                    else
                    {
                        // With this fallback, any .NET version from 4.0 up to 999.999 is accepted.
                        _recommendedNetVersionRange = new DotNetVersionInfoRange(new Version(4, 0), new Version(999, 999), DotNetVersionType.Net);
                    }
                }
            }
            else
            {
                ConnectionError = true;
            }
        }

        /// <summary>
        /// When called off the UI thread, it queues itself on the dispatcher with BeginInvoke and
        /// returns at once. The caller then waits on the semaphore instead of on the dialog.
        /// </summary>
        private void ShowUpdateDotNetDialog(DotNetVersionInfoRange recommendedVersionRange)
        {
            var dispatcher = Application.Current.Dispatcher;

            if (!(dispatcher.CheckAccess()))
            {
                dispatcher.BeginInvoke(new Action(() => ShowUpdateDotNetDialog(recommendedVersionRange)));
                return;
            }    
            
            new UpdateDotNetDialog(
                Application.Current.MainWindow, 
                _updateNetUrl, 
                this._netDialogClose, 
                recommendedVersionRange, 
                _nameProvider)
            .ShowDialog();
        }
		
        /// <summary>
        /// Ends in SearchingForUpdatesDone even when the connection failed. In that case
        /// AvailableSoftware keeps its previous value, and the selection is replaced only when that
        /// value is non-null.
        /// </summary>
        private void SearchForUpdates()
		{
			string serialNumber = _serialNumberProvider.SerialNumber;

			State = UpdateProcessState.SearchingForUpdates;

			Log.Info("Searching for updates for " + serialNumber + ".");

            if (Application.CanConnectToUpdateServer())
            {
                AvailableSoftware = RetrieveAvailableSoftware(serialNumber);
            }
            else
            {
                ConnectionError = true;
            }

            if (AvailableSoftware != null)
			{
				SoftwareSelectedForDownload = new Dictionary<string, Software>(AvailableSoftware);
			}

			State = UpdateProcessState.SearchingForUpdatesDone;
		}

		internal Dictionary<string, Software> RetrieveAvailableSoftware()
		{
			return RetrieveAvailableSoftware(_serialNumberProvider.SerialNumber);
		}

		/// <summary>
		/// Asks the server which software this serial number may use, and gathers the locally
		/// installed versions plus any saved reinstall candidates. It then asks the server for
		/// updates, sending the .NET and program versions as well. Each offer is kept only if the
		/// license check accepts it. Any server failure sets ConnectionError and yields an empty
		/// result, or a partial one if only the log call failed.
		/// </summary>
		internal Dictionary<string, Software> RetrieveAvailableSoftware(string serialNumber)
		{
			Dictionary<string, Software> availableSoftware = new Dictionary<string, Software>();

			using (ISoftwareUpdateInterfaceWrapper softwareUpdateInterface = WrapperFactory.GetSoftwareUpdateInterface())
			{
				List<Software> softwareAllowed = null;

				try
				{
					softwareAllowed = softwareUpdateInterface.GetSoftware(serialNumber);

					// A count of -1 in the log means the server returned null.
					Log.InfoFormat("{0} software types are allowed.", softwareAllowed != null ? softwareAllowed.Count : -1);
				}
				catch (Exception exc)
				{
					ConnectionError = true;
					Log.Warn("SearchForUpdates error calling GetSoftware.", exc);
				}

				if (softwareAllowed != null)
				{
					// Indexes each software under every name in AllNames. When two entries share a
					// name, the first one listed keeps it.
					Dictionary<string,Software> softwareAllowedDictionaryByKey = new Dictionary<string, Software>();
					
					foreach (Software software in softwareAllowed)
					{
						foreach (string softwareDictKey in software.AllNames)
						{
							if (!softwareAllowedDictionaryByKey.ContainsKey(softwareDictKey))
							{
								softwareAllowedDictionaryByKey.Add(softwareDictKey, software);
							}
						}
					}

                    // A registry-backed setting that makes the server include unreleased versions.
                    bool retrieveUnreleasedVersions = new UpdateNotifierSettings(_nameProvider.RegistrySubKeyUpdateNotifier).RetrieveUnreleasedVersions;

					if (retrieveUnreleasedVersions)
					{
						Log.Info("Debug mode, retreiving unreleased versions.");
					}

					var highestAcceptedNetVersion = new DotNetVersionDetector(_recommendedNetVersionRange).GetHighestAcceptedNetVersion();

					if (highestAcceptedNetVersion == null)
					{
						Log.Info("Could not detect any installed version of .NET Framework in the range specified by the server");
						// With no accepted .NET version, an empty Version (0.0) of type Unknown is
						// sent instead of null.
						highestAcceptedNetVersion = new DotNetVersionInfo(new Version(), DotNetVersionType.Unknown);
					}
					else
					{
						Log.Info("The highest accepted version in the recommended range was " + highestAcceptedNetVersion);
					}

					List<Software> newSoftware = new List<Software>();

					try
					{
						List<Software> currentSoftware = WrapperFactory.GetCurrentSoftware(softwareAllowedDictionaryByKey);

						Log.Info(currentSoftware.Aggregate("Currently installed software: ", (current, currentSoftware1) => current + Environment.NewLine + currentSoftware1.Name + " " + currentSoftware1.CurrentVersion.VersionAsString));

						var state = LoadStateFile();

						// Saved reinstall candidates that have a product code are added to the
						// installed list sent to the server, unless an equal entry is already
						// there.
						if (state != null && state.InstalledSoftwareFailureReinstall != null)
						{
							foreach (var container in state.InstalledSoftwareFailureReinstall)
							{
								if (container.Object.ProductCode != null)
								{
									var sw = new Software
									{
										Name = container.Object.Name,
										CurrentVersion = container.Object.CurrentVersion,
										ProductCode = container.Object.ProductCode,
										Language = container.Object.Language
									};

									if (!currentSoftware.Contains(sw))
									{
										currentSoftware.Add(sw);
									}
								}
							}
						}

						var updateNotifierVersion = Assembly.GetExecutingAssembly().GetName().Version;
						var minimumUpdateNotifierVersion = new Version(1, 0, 4, 41);

						if (updateNotifierVersion < minimumUpdateNotifierVersion)
						{
							updateNotifierVersion = minimumUpdateNotifierVersion;
						}

						newSoftware = softwareUpdateInterface.GetSoftwareUpdatesWithNetVersion(serialNumber,
																								highestAcceptedNetVersion,
																								updateNotifierVersion,
                                                                                                currentSoftware, 
																								retrieveUnreleasedVersions);
					}
					catch (Exception exc)
					{
						ConnectionError = true;
						Log.Warn("SearchForUpdates error calling GetSoftwareUpdates.", exc);
					}

					LicenseValidator licenseValidator = new LicenseValidator();

					// Keep newSoftware that has a valid, and !=null RecommendedVersion
					foreach (Software currentSoftware in newSoftware)
					{
						// The first offer for each Name wins.
						// SetRecommendedVersionBasedOnLicenseInfo sets the recommended version and
						// returns false for offers that are left out.
						if (!availableSoftware.ContainsKey(currentSoftware.Name) && licenseValidator.SetRecommendedVersionBasedOnLicenseInfo(currentSoftware))
						{
							availableSoftware.Add(currentSoftware.Name, currentSoftware);
						}
					}

					string log = string.Format("Searching for updates done, found {0} new updates.", availableSoftware.Count);

					if (availableSoftware.Count > 0)
					{
						foreach (Software software in availableSoftware.Values)
						{
							log += string.Format("{0}Name: {1}, current version: {2}, new version: {3}", Environment.NewLine,
								software != null ? software.Name : "not found",
								software != null && software.CurrentVersion != null ? software.CurrentVersion.VersionAsString : "not found",
								software != null && software.RecommendedVersion != null ? software.RecommendedVersion.VersionAsString : "not found");
						}

						try
						{
							// The summary is sent to the server only when updates were found. A
							// failure to send is only logged.
							softwareUpdateInterface.Log(new SoftwareUpdateLogItem(serialNumber, Assembly.GetExecutingAssembly().GetName().Version.ToString(), log));
						}
						catch (Exception e)
						{
							Log.Warn("SearchForUpdates error sending log.", e);
						}
						                        
                        // Records when an update was last found, in the user settings.
                        new UserSettings(_nameProvider).UpdateNotifierLastTimeUpdateFound = DateTime.Now;
					}

					Log.Info(log);
				}
			}

			return availableSoftware;
		}

		/// <summary>
		/// Sets the state first, so sleep inhibition is on before the download starts. It then
		/// hands over a snapshot array of the current selection.
		/// </summary>
		public void Download()
		{            
			State = UpdateProcessState.DownloadingUpdates;
			_downloadManager.Download(SoftwareSelectedForDownload.Values.ToArray());
		}

	    /// <summary>
	    /// Acts only during a download. On suspend it closes the download manager, and on resume it
	    /// starts the same selection again.
	    /// </summary>
	    private void SystemEventsOnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
		{
			if (State == UpdateProcessState.DownloadingUpdates)
			{
				if (e.Mode == PowerModes.Suspend)
				{
					_downloadManager.Close();
				}
				else if (e.Mode == PowerModes.Resume)
				{
					_downloadManager.Download(SoftwareSelectedForDownload.Values.ToArray());
				}
			}
		}

		/// <summary>
		/// Runs on a thread-pool thread every 60 seconds while downloading and reports activity to
		/// keep the machine awake.
		/// </summary>
		private void OnInhibitSleepTimerTick(object sender)
		{
			_windowsActivityReporter.ReportActivity(true);
		}

		private void InhibitSleepMode(bool inhibit)
		{
			if (inhibit)
			{
				// The first report comes after 60 seconds and then repeats every 60 seconds.
				TimeSpan timeSpan = TimeSpan.FromSeconds(60);
				_inhibitSleepTimer.Change(timeSpan, timeSpan);
			}
			else
			{
				// Stops the timer and reports that activity has ended.
				_inhibitSleepTimer.Change(Timeout.Infinite, Timeout.Infinite);
				_windowsActivityReporter.ReportActivity(false);
			}
		}

		/// <summary>
		/// Every file the manager reports as downloaded is MD5-checked. Failing files join the
		/// manager's own failures in DownloadedSoftwareFailure. This may run on a non-UI thread,
		/// which is why the Add helpers marshal.
		/// </summary>
		private void OnDownloadManagerAllDownloadsComplete(object sender, EventArgs e)
		{
			var md5 = new Md5Validation();
			
			foreach (Software software in _downloadManager.DownloadedSoftware)
			{
				if (md5.ValidateSoftware(software))
				{
					AddDownloadedSoftware(software);
				}
				else
				{
					AddDownloadedSoftwareFailure(software);
				}
			}

			foreach (Software software in _downloadManager.DownloadedSoftwareFailure)
			{
				AddDownloadedSoftwareFailure(software);
			}

			State = UpdateProcessState.DownloadingUpdatesDone;
		}

		/// <summary>
		/// Builds the install queue and list from DownloadedSoftware, then saves the state. An
		/// admin user installs in this process. Otherwise it starts the unelevated helper and
		/// relaunches this program with runas and "RestartForAdminInstall", then shuts down. Begin
		/// on the elevated side restores the saved queue and calls this method again.
		/// </summary>
		public void InstallPreparation()
		{
			_softwareInstallList = new List<SoftwareInstallProcess>();
			_softwareInstallQueue = new Queue<SoftwareInstallProcess>();

			foreach (Software software in DownloadedSoftware)
			{
				SoftwareInstallProcess softwareInstallProcess = new SoftwareInstallProcess(software, software.TempFilePath);
				_softwareInstallQueue.Enqueue(softwareInstallProcess);
				_softwareInstallList.Add(softwareInstallProcess);
			}

			// Save state before doing anything more. The user may escalate in UAC-prompt.
			SaveState();

			ProcessStartInfo startInfo = new ProcessStartInfo();
			string processPath = Assembly.GetEntryAssembly().Location;

			startInfo.UseShellExecute = true;
			startInfo.WorkingDirectory = Environment.CurrentDirectory;
			startInfo.FileName = PathsAndConstants.UpdateNotifierUnelevatedApplicationPath;
			// The helper receives the entry assembly's quoted path followed by
			// "RestartCheckForUnlockedSoftware".
			startInfo.Arguments = "\"" + processPath + "\"" + " RestartCheckForUnlockedSoftware";
			startInfo.WindowStyle = ProcessWindowStyle.Hidden;

		    if (WindowsSecurityUtils.IsCurrentUserAdmin)
			{
				Install();
			}
			else
			{
                try
                {
                    // The helper is not started again if a process with its name is already
                    // running.
                    var alreadyRunning = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(PathsAndConstants.UpdateNotifierUnelevatedApplicationName)).Any();
			        if (!alreadyRunning)
                    {
                        Process.Start(startInfo);
                    }
                }
				catch (Win32Exception we)
				{
					Log.Error("Error while trying to restart the process for starting other unelevated processes", we);
				}

				ProcessStartInfo startInfoAdmin = new ProcessStartInfo();
				startInfoAdmin.UseShellExecute = true;
				startInfoAdmin.WorkingDirectory = Environment.CurrentDirectory;
				startInfoAdmin.FileName = processPath;
				startInfoAdmin.Arguments = "RestartForAdminInstall";
				startInfoAdmin.Verb = "runas";

				try
				{
					// If the user declines the elevation prompt, Process.Start throws
					// Win32Exception. The method then returns without shutting down, and the
					// downloaded state is kept.
					Process.Start(startInfoAdmin);
				}
				catch (Win32Exception we)
				{
					Log.Error("Error while trying to restart the process", we);
					return;
				}
                
                Application.Current.Shutdown();
			}
		}

		/// <summary>
		/// Writes a machine-wide Run value such as "C:\dir\app.exe" Automatic, using this
		/// assembly's folder and the executable name. It then sets InstallingUpdates and starts the
		/// queue on a thread-pool thread.
		/// </summary>
		private void Install()
		{
			string fileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), _nameProvider.UpdateNotifierExecutableName);
			string runValue = string.Format(CultureInfo.InvariantCulture, "\"{0}\" {1}", fileName, UpdateNotifierAutomaticCommandLineArgument);
			_autostartHelperHklm.WriteKey(_nameProvider.UpdateNotifierRunRegistryValueName, runValue, true);

			State = UpdateProcessState.InstallingUpdates;
			ThreadPool.QueueUserWorkItem(o => RunQueuedSoftware());
		}

		/// <summary>
		/// Starts the item at the head of the queue without removing it. Its SoftwareInstalled
		/// handler dequeues it and calls this method again, so items run one after another until
		/// the queue is empty. At that point the collected log is sent and the final state is
		/// chosen. Does nothing if InstallPreparation has not run.
		/// </summary>
		private void RunQueuedSoftware()
		{
			if (_softwareInstallQueue != null)
			{
				if (_softwareInstallQueue.Count == 0)
				{
					Log.Info("Update process complete");

					DbLog.Log(LogStringBuilder.ToString(), _serialNumberProvider.SerialNumber);
				    State = InstallRequiresApplicationRestart
				        ? UpdateProcessState.InstallingUpdatesDoneRestartRequiredApplication
				        : UpdateProcessState.InstallingUpdatesDone;
					return;
				}                
				SoftwareInstallProcess process = _softwareInstallQueue.Peek();
				// The lambda captures this process, so the handler knows which one finished.
				process.SoftwareInstalled += (o, softwareInstalledEventArgs) => OnProcessSoftwareInstalled(process, o, softwareInstalledEventArgs);
				process.SoftwareStepCompleted += OnProcessSoftwareStepCompleted;

				Log.Info("Starting install for " + (process.SoftwareItem != null ? process.SoftwareItem.Name : "?"));
				process.Run();
			}
		}

		/// <summary>
		/// A clean finish counts as installed. After errors or a pending abort, the actual
		/// installation state decides whether the item counts as installed, failed at another
		/// version, or needs a reinstall. Unknown results throw.
		/// </summary>
		private void OnProcessSoftwareInstalled(SoftwareInstallProcess process, object o, ParameterizedEventArgs<Software> softwareInstalledEventArgs)
		{
			LogStringBuilder.AppendLine(process.LogMessage);
			
			Log.Info("Installed " + (softwareInstalledEventArgs != null && softwareInstalledEventArgs.Value != null ? softwareInstalledEventArgs.Value.Name : "?"));

			SetInstallProgress();

			// Removes the head of the queue, which is the process that just finished, because
			// items run one at a time.
			SoftwareInstallProcess currentProcess = _softwareInstallQueue.Dequeue();
			SoftwareInstallProcess senderProcess = (SoftwareInstallProcess) o;

			if (senderProcess.HasErrors || senderProcess.IsAbortPending)
			{
				Log.Info("The install had errors.");

				switch (WrapperFactory.IsInstalled(currentProcess.SoftwareItem))
				{
					case InstallationStateResult.InstalledExpectedVersion:
						Log.Info("The expected version of software is installed.");
						AddInstalledSoftware(currentProcess.SoftwareItem);
						break;
					case InstallationStateResult.InstalledOtherVersion:
						Log.Info("Another vesrion of software is installed.");
						AddInstalledSoftwareFailure(currentProcess.SoftwareItem);
						break;
					case InstallationStateResult.NotInstalled:
						Log.Info("Software not installed, reinstall later.");
						AddInstalledSoftwareFailureReinstall(currentProcess.SoftwareItem);
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
			else
			{
				AddInstalledSoftware(currentProcess.SoftwareItem);
			}

			// Saves after each item, so a relaunch resumes with only the items still queued.
			SaveState();
			RunQueuedSoftware();
		}

		/// <summary>
		/// Logs any step error and refreshes the progress totals.
		/// </summary>
		private void OnProcessSoftwareStepCompleted(object o, ParameterizedEventArgs<IAsyncProcess> softwareStepCompletedEventArgs)
		{
			Log.Info("Completed install step");

			if (softwareStepCompletedEventArgs.Value != null)
			{
				IAsyncProcess currentProcess = softwareStepCompletedEventArgs.Value;
                if (softwareStepCompletedEventArgs.Value.HasError)
				{
					Log.ErrorFormat("Step completed with errors:{0}{1}", Environment.NewLine, currentProcess.ErrorMessage);                    
                }               
			}

			SetInstallProgress();
        }

		public int InstallationSteps
		{
			get
			{
				return _installationSteps;
			}
		}

		public int CurrentInstallationStep
		{
			get
			{
				return _currentInstallationStep;
			}
		}

		/// <summary>
		/// Sums over every install process of the run, not only the queued ones. For example, with
		/// processes of 3 and 2 steps where the first is done, it reports 3 of 5.
		/// </summary>
		private void SetInstallProgress()
		{
			int currentProcessesCompleted = 0;
			int processCount = 0;

			foreach (SoftwareInstallProcess softwareInstallProcess in _softwareInstallList)
			{
				currentProcessesCompleted += softwareInstallProcess.ProcessesCompleted;
				processCount += softwareInstallProcess.ProcessCount;
			}

			_currentInstallationStep = currentProcessesCompleted;
			_installationSteps = processCount;

			NotifyPropertyChanged("InstallationSteps");
			NotifyPropertyChanged("CurrentInstallationStep");
		}

		/// <summary>
		/// Saves the state and sets CheckingIfDone. If the unelevated helper is running, it writes
		/// the signal file and shuts this process down. Otherwise it runs the check in this
		/// process.
		/// </summary>
		public void RequestCheckIfDone()
		{
			SaveState();

			State = UpdateProcessState.CheckingIfDone;

            if (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(PathsAndConstants.UpdateNotifierUnelevatedApplicationName)).Any())
            {
                try
                {
                    //Creating a signal file that lets this process know that we are done
                    //and thus does not need to restart itself.
                    using (StreamWriter writer = File.CreateText(PathsAndConstants.UpdateNotifierUnelevatedSignalFilePath))
                    {
                        writer.WriteLine("Done " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,fff"));

                        writer.Flush();
                        writer.Close();
                    }
                }
                catch (Exception exc)
                {
                    Log.Error("Error while trying to create unelevated restart signal file", exc);
                }

                Application.Current.Shutdown();
                return;}

		    CheckIfDone();
		}

		/// <summary>
		/// Shows SearchingForUpdates while a thread-pool thread compares the offers held before
		/// with a fresh server query.
		/// </summary>
		private void CheckIfDone()
		{
			State = UpdateProcessState.SearchingForUpdates;

            // AvailableSoftware is read when the work item runs, before RetrieveAvailableSoftware
            // returns, so the comparison uses the earlier offers.
            ThreadPool.QueueUserWorkItem(o => CheckIfDone(AvailableSoftware, RetrieveAvailableSoftware ()));
		}

		/// <summary>
		/// Any newly offered software starts a new search cycle. Otherwise the run finishes through
		/// Done.
		/// </summary>
		private void CheckIfDone(IDictionary<string, Software> previouslyAvailableSoftware, IDictionary<string, Software> currentlyAvailableSoftware)
		{
			IList<Software> unlockedSoftware = FindUnlockedSoftware(previouslyAvailableSoftware, currentlyAvailableSoftware);

			Log.InfoFormat("Checked if there were any unlocked versions from previous update, found {0}.", unlockedSoftware.Count);

			if (unlockedSoftware.Count > 0)
			{
				Restart();
			}
			else
			{
				Done();
			}
		}

		/// <summary>
		/// Returns the current entries that have no previous entry with the same Name and
		/// RecommendedVersion.FullVersion. For example, with previous {A 2.0} and current {A 2.0, B
		/// 1.1, A' 2.1}, it returns B and A'. A null previous dictionary returns every current
		/// entry.
		/// </summary>
		public IList<Software> FindUnlockedSoftware(IDictionary<string, Software> previouslyAvailableSoftware, IDictionary<string, Software> currentlyAvailableSoftware)
		{
			List<Software> unlockedSoftware = new List<Software>();

			foreach (Software c in currentlyAvailableSoftware.Values)
			{
				bool isNew = false;

				if (previouslyAvailableSoftware != null)
				{
					foreach (Software p in previouslyAvailableSoftware.Values)
					{
						if (c.Name == p.Name && c.RecommendedVersion.FullVersion == p.RecommendedVersion.FullVersion)
						{
							isNew = true;
							break;
						}
					}
				}

				if (!isNew)
				{
					unlockedSoftware.Add(c);
				}
			}

			return unlockedSoftware;
		}

		/// <summary>
		/// When called from the thread pool, it runs itself on the UI thread with a synchronous
		/// Invoke. It clears the saved state, deletes old installers and empties DownloadedSoftware
		/// before checking .NET and searching again.
		/// </summary>
		private void Restart()
		{
			if (Application.Current.Dispatcher.CheckAccess())
			{
				ClearAndSaveState();
				DeleteOldInstallers();

				_downloadedSoftware.Clear();

                CheckIfUpdateDotNetRecommended();
                SearchForUpdates();
			}
			else
			{
				Application.Current.Dispatcher.Invoke(Restart);
			}
		}

		/// <summary>
		/// The saved state and old installers are removed only when no server call failed and
		/// nothing awaits reinstall. Otherwise the state file is kept, so the next Begin can pick
		/// up the reinstall list. State becomes Done in either case.
		/// </summary>
		public void Done()
		{
			// Remove the app data folder if everything was successful.
			// Also see QR83781 - "Check corrupt version, remove when d/l fails".
			if (!ConnectionError && (InstalledSoftwareFailureReinstall == null || InstalledSoftwareFailureReinstall.Count == 0))
			{
				ClearAndSaveState();
				DeleteOldInstallers();
			}

			State = UpdateProcessState.Done;
		}

		public void SaveState()
		{
			SaveState(false);
		}

		public void ClearAndSaveState()
		{
			SaveState(true);
		}

		/// <summary>
		/// Save state.
		/// </summary>
		/// <param name="clear">If true, information that we don't need after a complete installation/update will be cleared before saving.</param>
		private void SaveState(bool clear)
		{
			StateList<Software> queuedInstallSteps = new StateList<Software>();
			StateList<Software> installedSoftware = new StateList<Software>();
			StateList<Software> installedSoftwareFailure = new StateList<Software>();
			StateList<Software> installedSoftwareFailureReinstall = new StateList<Software>();
			StateList<Software> availableSoftware = new StateList<Software>();

			if (!clear)
			{
				if (_softwareInstallQueue != null)
				{
					// Includes the item that is currently installing, because it stays in the
					// queue until its completion handler runs.
					foreach (SoftwareInstallProcess softwareInstallProcess in _softwareInstallQueue)
					{
						queuedInstallSteps.Add(softwareInstallProcess.SoftwareItem);
					}
				}

				if (InstalledSoftware != null)
				{
					foreach (Software software in InstalledSoftware)
					{
						installedSoftware.Add(software);
					}
				}

				if (InstalledSoftwareFailure != null)
				{
					foreach (Software software in InstalledSoftwareFailure)
					{
						installedSoftwareFailure.Add(software);
					}
				}

				if (AvailableSoftware != null)
				{
					foreach (KeyValuePair<string, Software> availableSW in AvailableSoftware)
					{
						availableSoftware.Add(availableSW.Value);
					}
				}
			}

			if (InstalledSoftwareFailureReinstall != null)
			{
				foreach (Software software in InstalledSoftwareFailureReinstall)
				{
					installedSoftwareFailureReinstall.Add(software);
				}
			}

			var state = new State
			{
				QueuedInstallSteps = queuedInstallSteps,
				InstalledSoftware = installedSoftware,
				InstalledSoftwareFailure = installedSoftwareFailure,
				InstalledSoftwareFailureReinstall = installedSoftwareFailureReinstall,
				AvailableSoftware = availableSoftware
			};

			var stateManager = new StateManager();

			string filePath = Path.Combine(PathsAndConstants.GetAppDataFolder(_nameProvider.UpdateNotifierProductName), PathsAndConstants.UpdateNotifierStateFile);

			// First delete legacy state.xml file if there is one.
			string legacyFilePath = Path.Combine(PathsAndConstants.GetLegacyAppDataFolder(_nameProvider.UpdateNotifierProductName), PathsAndConstants.UpdateNotifierStateFile);

			if (File.Exists(legacyFilePath))
			{
				try
				{
					// A failed delete is only logged, and the new file is still written.
					File.Delete(legacyFilePath);
				}
				catch (Exception e)
				{
					Log.Error("Failure to delete legacy state file", e);
				}
			}

			// The state is always written to the current app data folder, never to the legacy one.
			stateManager.Save(filePath, state);

			Log.InfoFormat("State saved, queue: {0}, installed: {1}, failed: {2}, failed_reinstall: {3}, available: {4}", queuedInstallSteps.Count, installedSoftware.Count, installedSoftwareFailure.Count, installedSoftwareFailureReinstall.Count, availableSoftware.Count);
		}

		/// <summary>
		/// Queued steps go back into DownloadedSoftware, so InstallPreparation can rebuild the
		/// queue from them. Available software is keyed by Name, and Dictionary.Add throws if the
		/// saved list holds two entries with the same name. AvailableSoftware is replaced only when
		/// the saved list is non-null. A null state changes nothing.
		/// </summary>
		private void RestoreState(State state)
		{
			if (state != null)
			{
				if (state.QueuedInstallSteps != null)
				{
					foreach (var container in state.QueuedInstallSteps)
					{
						AddDownloadedSoftware(container.Object);
					}
				}

				if (state.InstalledSoftware != null)
				{
					foreach (var container in state.InstalledSoftware)
					{
						AddInstalledSoftware(container.Object);
					}
				}

				if (state.InstalledSoftwareFailure != null)
				{
					foreach (var container in state.InstalledSoftwareFailure)
					{
						AddInstalledSoftwareFailure(container.Object);
					}
				}

				if (state.InstalledSoftwareFailureReinstall != null)
				{
					foreach (var container in state.InstalledSoftwareFailureReinstall)
					{
						AddInstalledSoftwareFailureReinstall(container.Object);
					}
				}

				Dictionary<string, Software> availableSoftware = new Dictionary<string, Software>();

				if (state.AvailableSoftware != null)
				{
					foreach (SerializableContainer<Software> software in state.AvailableSoftware)
					{
						availableSoftware.Add(software.Object.Name, software.Object);
					}

					AvailableSoftware = availableSoftware;
				}

				Log.InfoFormat("Restored state, queue: {0}, installed: {1}, failed: {2}, failed_reinstall: {3}, available: {4}", state.QueuedInstallSteps != null ? state.QueuedInstallSteps.Count : 0, state.InstalledSoftware != null ? state.InstalledSoftware.Count : 0, state.InstalledSoftwareFailure != null ? state.InstalledSoftwareFailure.Count : 0, state.InstalledSoftwareFailureReinstall != null ? state.InstalledSoftwareFailureReinstall.Count : 0, availableSoftware.Count);
			}
		}

		#endregion

		#region INotifyPropertyChanged implementation

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Also called from inside the class for the derived Is* flags and the progress values,
		/// which have no setters of their own.
		/// </summary>
		public void NotifyPropertyChanged(string propertyName)
		{
			EventHelper.Fire(PropertyChanged, this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion
	}
}
