/*
 * Runs one software item's install as a queue of IAsyncProcess steps, executed one after another.
 * InitProcessQueue builds the queue in a fixed order: close applications, before-uninstall
 * commands, an optional silent msiexec uninstall, after-uninstall commands, before-install
 * commands, the install step itself, then after-install commands. Run starts the first step. Each
 * step's ProcessFinished handler merges its error, restart and abort flags into this object and
 * starts the next step. EndInstallProcess then runs on the WPF dispatcher thread and fires
 * SoftwareInstalled. Meanwhile a timer adds random extra progress so that
 * SoftwareItem.InstallStepsProcessed keeps moving during long steps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Timers;
using Microsoft.Win32;
using Timer = System.Timers.Timer;
using Tobii.Cx.Popup.Common;
using Tobii.Cx.Popup.Common.Logging;
using Tobii.Cx.Popup.Common.NameProviders;
using Tobii.Cx.Popup.Common.Utilities;
using Tobii.Cx.Popup.Server.Data.DomainModel;
using Tobii.UpdateNotifier.EyeControl;
using Tobii.UpdateNotifier.Wrappers;
using IRegistryHelper = Tobii.Cx.Popup.Common.Utilities.IRegistryHelper;

namespace Tobii.UpdateNotifier.UpdateProcess
{
    public class SoftwareInstallProcess : IDisposable
    {
        private const string Msiexec = "Msiexec";
        /// <summary>
        /// Number of extra progress units reserved for the timer, on top of one unit per queued
        /// step.
        /// </summary>
        private const int InstallationStepsTotalTimer = 200;
        private const int InstallationStepsIntervalTimer = 2000;
        private const int InstallationStepMaximum = 5;
        private const int InstallationTimeMinimumInMs = 1000;
        private const int InstallationTimeMaximumInMs = 5000;
        private const string RegistrySubKeyDisableCmd = @"Software\Policies\Microsoft\Windows\System";
        private const string RegistryDisableCmdValueName = "DisableCMD";

        /// <summary>
        /// Steps are dequeued as they start. The remaining count therefore feeds the progress
        /// figures, and emptying the queue ends the install.
        /// </summary>
        private readonly Queue<IAsyncProcess> _processQueue = new Queue<IAsyncProcess>();
        private readonly StringBuilder _logMessage = new StringBuilder();

        private EyeTrackingState _eyeTrackingState;
        private Software _softwareItem;
        private int _processCount;
        private string _disableCmdValue;
        /// <summary>
        /// Timer-driven progress units. The timer keeps this below InstallationStepsTotalTimer,
        /// completion sets it to exactly that value, and EndInstallProcess resets it to 0.
        /// </summary>
        private int _additionalInstallationStep;
        private Timer _installationStepTimer;
        private Random _installationStepRandomizer;
        private Random _installationTimeRandomizer;

        /// <summary>
        /// FileLocation must be assigned before InitProcessQueue, because the install steps built
        /// there format their commands with it.
        /// </summary>
        public SoftwareInstallProcess(Software software, string fileLocation)
        {
            _softwareItem = software;
            FileLocation = fileLocation;
            IsAbortPending = false;

            _installationStepTimer = new Timer(InstallationStepsIntervalTimer);
            _installationStepTimer.Elapsed += InstallationStepTimerOnElapsed;

            _installationStepRandomizer = new Random();
            _installationTimeRandomizer = new Random();

            InitProcessQueue();
        }

        public void Dispose()
        {
            if (_installationStepTimer != null)
            {
                _installationStepTimer.Elapsed -= InstallationStepTimerOnElapsed;
                _installationStepTimer.Dispose();
            }
        }

        public event EventHandler<ParameterizedEventArgs<Software>> SoftwareInstalled;
        public event EventHandler<ParameterizedEventArgs<IAsyncProcess>> SoftwareStepCompleted;

        /// <summary>
        /// Runs only when the item and its RecommendedVersion are non-null. Otherwise the queue and
        /// ProcessCount keep their previous values.
        /// </summary>
        private void InitProcessQueue()
        {
            if (SoftwareItem != null && SoftwareItem.RecommendedVersion != null)
            {
                _processQueue.Clear();


                if (SoftwareItem.CloseApplications != null)
                {
                    _processQueue.Enqueue(new CloseApplicationProcess(SoftwareItem.Name, SoftwareItem.CloseApplications));
                }
                if (SoftwareItem.BeforeUninstallCommands != null)
                {
                    foreach (var command in SoftwareItem.BeforeUninstallCommands)
                    {
                        _processQueue.Enqueue(new AsyncProcess(command.Command, command.Arguments, command.WaitForExit));
                    }
                }
                if (SoftwareItem.CurrentVersion != null && SoftwareItem.CurrentVersion.BeforeUninstallCommands != null)
                {
                    foreach (var command in SoftwareItem.CurrentVersion.BeforeUninstallCommands)
                    {
                        _processQueue.Enqueue(new AsyncProcess(command.Command, command.Arguments, command.WaitForExit));
                    }
                }
                // The uninstall step is added only for items that are not the auto-update client,
                // that request it and that have a product code; /q keeps msiexec silent.
                if (!SoftwareItem.IsAutoUpdateClient && SoftwareItem.RecommendedVersion.RunUninstallBeforeInstaller && !string.IsNullOrEmpty(SoftwareItem.ProductCode))
                {
                    var process = new AsyncProcess(Msiexec, "/uninstall " + SoftwareItem.ProductCode + " /q", true) { IsUsingWindowsInstaller = true };
                    _processQueue.Enqueue(process);
                }
                if (SoftwareItem.CurrentVersion?.AfterUninstallCommands != null)
                {
                    foreach (var command in SoftwareItem.CurrentVersion.AfterUninstallCommands)
                    {
                        _processQueue.Enqueue(new AsyncProcess(command.Command, command.Arguments, command.WaitForExit));
                    }
                }
                if (SoftwareItem.AfterUninstallCommands != null)
                {
                    foreach (var command in SoftwareItem.AfterUninstallCommands)
                    {
                        _processQueue.Enqueue(new AsyncProcess(command.Command, command.Arguments, command.WaitForExit));
                    }
                }
                if (SoftwareItem.BeforeInstallCommands != null)
                {
                    foreach (var command in SoftwareItem.BeforeInstallCommands)
                    {
                        _processQueue.Enqueue(new AsyncProcess(command.Command, command.Arguments, command.WaitForExit));
                    }
                }
                if (SoftwareItem.RecommendedVersion?.BeforeInstallCommands != null)
                {
                    foreach (var command in SoftwareItem.RecommendedVersion.BeforeInstallCommands)
                    {
                        _processQueue.Enqueue(new AsyncProcess(command.Command, command.Arguments, command.WaitForExit));
                    }
                }

                var seriesNameProvider = new ISeriesNameProvider();
                // The installation state is used only by the second install branch below.
                var isInstalled = WindowsInstalledSoftwareInfoUtils.IsInstalled(SoftwareItem);

                // Exactly one install step is chosen. The auto-update client extracts into this
                // executable's own folder. The named product, when missing or at another version
                // with no install command, is extracted into its executable's folder. Anything
                // else runs its install command.
                if (SoftwareItem.IsAutoUpdateClient)
                {
                    var updateDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    _processQueue.Enqueue(new SelfUpdatingProcess(FileLocation, SoftwareItem, updateDirectory));
                }
                else if (SoftwareItem.Name == seriesNameProvider.WelcomeGuideProductName
                        && (isInstalled == InstallationStateResult.NotInstalled || isInstalled == InstallationStateResult.OtherVersionInstalled)
                        && SoftwareItem.RecommendedVersion != null
                        && string.IsNullOrEmpty(SoftwareItem.RecommendedVersion.InstallCommand))
                {
                    var welcomeGuideInstallationFolder = Path.GetDirectoryName(new WelcomeGuideSettings(seriesNameProvider).ExecutableLocation);
                    _processQueue.Enqueue(new SelfUpdatingProcess(FileLocation, SoftwareItem, welcomeGuideInstallationFolder));
                }
                else if (!SoftwareItem.IsAutoUpdateClient && SoftwareItem.RecommendedVersion != null)
                {
                    // Both strings take FileLocation as {0}. For example, an argument template "/i
                    // \"{0}\" /qn" receives the downloaded file path.
                    var install = string.Format(SoftwareItem.RecommendedVersion.InstallCommand, FileLocation);
                    var arguments = string.Format(SoftwareItem.RecommendedVersion.InstallArgument, FileLocation);
                    var process = new AsyncProcess(install, arguments, true)
                    {
                        IsUsingWindowsInstaller = true,
                        RedirectOutput = SoftwareItem.RecommendedVersion.RedirectLogs
                    };

                    _processQueue.Enqueue(process);
                }

                if (SoftwareItem.RecommendedVersion?.AfterInstallCommands != null)
                {
                    foreach (var command in SoftwareItem.RecommendedVersion.AfterInstallCommands)
                    {
                        _processQueue.Enqueue(new AsyncProcess(command.Command, command.Arguments, command.WaitForExit));
                    }
                }
                if (SoftwareItem.AfterInstallCommands != null)
                {
                    foreach (var command in SoftwareItem.AfterInstallCommands)
                    {
                        _processQueue.Enqueue(new AsyncProcess(command.Command, command.Arguments, command.WaitForExit));
                    }
                }
                // Example: five queued steps give ProcessCount 205, with 200 of those units
                // reserved for the timer.
                ProcessCount = InstallationStepsTotalTimer + _processQueue.Count;
            }
        }

        public Software SoftwareItem
        {
            get
            {
                return _softwareItem;
            }
            // Assigning a new item rebuilds the queue from scratch and uses the current
            // FileLocation.
            set
            {
                _softwareItem = value;
                InitProcessQueue();
            }
        }

        private string FileLocation { get; set; }
        public string LogMessage => _logMessage.ToString();
        public bool HasErrors { get; set; }
        public bool IsAbortPending { get; set; }
        public bool RequiresRestart { get; set; }

        public int ProcessCount
        {
            get
            {
                return _processCount;
            }
            // Also pushed into SoftwareItem.InstallSteps, but only when the value changes.
            private set
            {
                if (_processCount != value)
                {
                    _processCount = value;
                    SoftwareItem.InstallSteps = _processCount;
                }
            }
        }

        public int ProcessesCompleted
        {
            get
            {
                // Example: ProcessCount 205, 3 steps still queued and 50 timer units give 205 -
                // 200 - 3 + 50 = 52. A step that is running already counts, because it has left
                // the queue.
                return _processQueue == null ? 0 : ProcessCount - InstallationStepsTotalTimer - _processQueue.Count + _additionalInstallationStep;
            }
        }

        /// <summary>
        /// Requires SoftwareItem.RecommendedVersion to be non-null. The eye-tracking state and the
        /// command-prompt policy saved here are restored in EndInstallProcess.
        /// </summary>
        public void Run()
        {
            LogInternal("== " + SoftwareItem.Name + " ==");
            if (SoftwareItem.IsEyeControlSuite)
            {
                _eyeTrackingState = Application.EyeTrackingServerHelper.CurrentEyeTrackingState;
                if (Application.HostManager != null && Application.HostManager.IsEyeTrackingHostInitialized)
                {
                    ((Application)System.Windows.Application.Current).CloseEyeTrackingSdk();
                }
            }

            if (SoftwareItem.RecommendedVersion.RequiresCmd)
            {
                Log.Info("Installation requires Command Prompt");
                EnableCommandPrompt();
            }

            // The counter is reset before the timer starts so that progress from a previous run is
            // not carried over.
            _additionalInstallationStep = 0;
            _installationStepTimer.Start();
            RunQueuedProcesses();
        }

        /// <summary>
        /// Starts one step per call. The step's ProcessFinished handler calls this method again, so
        /// the chain continues on whichever thread finished the step until the queue is empty or an
        /// abort is pending.
        /// </summary>
        private void RunQueuedProcesses()
        {
            if (_processQueue != null && SoftwareItem != null)
            {
                SoftwareItem.IsInstalling = true;

                // Abort is checked before each dequeue. It is set from outside or by a finished
                // step reporting IsAborted, so the steps left in the queue are skipped.
                if (IsAbortPending)
                {
                    _processQueue.Clear();
                    EndInstallProcess("Install of " + SoftwareItem.Name + " aborted");
                    return;
                }

                // Setting the timer units to their full reserve makes ProcessesCompleted equal
                // ProcessCount, so reported progress ends at 100%.
                if (_processQueue.Count == 0)
                {
                    _additionalInstallationStep = InstallationStepsTotalTimer;
                    SoftwareItem.InstallStepsProcessed = ProcessesCompleted;
                    EndInstallProcess("Installed " + SoftwareItem.Name);
                    return;
                }

                var process = _processQueue.Dequeue();
                process.ProcessFinished += delegate
                {
                    // Flags are OR-merged, so an error in any step leaves HasErrors true for the
                    // whole install.
                    HasErrors |= process.HasError;
                    // Combined across steps, so a restart needed by any step is kept.
                    RequiresRestart |= process.RequiresRestart;
                    LogInternal(process.LogMessage);
                    IsAbortPending |= process.IsAborted;
                    EventHelper.Fire(SoftwareStepCompleted, this, new ParameterizedEventArgs<IAsyncProcess>(process));
                    SoftwareItem.InstallStepsProcessed = ProcessesCompleted;
                    // Runs only after the log, the event and the progress have been updated, so
                    // listeners see each step finish before the next one starts.
                    RunQueuedProcesses();
                };
                process.Start();
            }
        }

        /// <summary>
        /// Stops the timer and restores the command-prompt policy before the result is reported.
        /// </summary>
        private void EndInstallProcess(string logMessage)
        {
            _installationStepTimer.Stop();
            _additionalInstallationStep = 0;

            if (SoftwareItem.RecommendedVersion.RequiresCmd)
            {
                DisableCommandPrompt();
            }

            // Eye-tracking restart and SoftwareInstalled must run on the UI thread. When called
            // from a worker thread, the method re-enters itself through Dispatcher.Invoke, which
            // blocks until the UI thread has finished.
            if (System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                if (SoftwareItem.IsEyeControlSuite)
                {
                    Application.EyeTrackingServerHelper.StartEyeTrackingServer();
                    Application.HostManager = Application.EyeTrackingServerHelper.ResetHostManager();
                    Application.EyeTrackingServerHelper.StartEyeTrackingAccordingToState(_eyeTrackingState);
                }

                LogInternal(logMessage);
                EventHelper.Fire(SoftwareInstalled, this, new ParameterizedEventArgs<Software>(SoftwareItem));
            }
            else
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => { EndInstallProcess(logMessage); }));
            }

        }

        /// <summary>
        /// Only appends to LogMessage. Empty messages from steps that logged nothing are dropped.
        /// </summary>
        private void LogInternal(string message)
        {
            if (!string.IsNullOrEmpty(message))
            {
                _logMessage.AppendLine(message);
            }
        }

        /// <summary>
        /// Writes back the DisableCMD value saved by EnableCommandPrompt. When no value was saved,
        /// because the policy was absent, the registry is left alone.
        /// </summary>
        private void DisableCommandPrompt()
        {
            if (_disableCmdValue == null)
            {
                Log.Info("Registry entry for restoring Command Prompt was null. No changes will be done.");
                return;
            }

            using (var registryHelper = WrapperFactory.GetRegistryHelper(RegistryHive.CurrentUser, RegistrySubKeyDisableCmd))
            {
                Log.Info("Restoring Command Prompt permission.");
                registryHelper.WriteKey(RegistryDisableCmdValueName, _disableCmdValue, RegistryValueKind.DWord, false);
            }
        }

        /// <summary>
        /// Saves the current DisableCMD policy value in _disableCmdValue and then deletes the
        /// value, so that command-line installers can run.
        /// </summary>
        private void EnableCommandPrompt()
        {
            using (var registryHelper = WrapperFactory.GetRegistryHelper(RegistryHive.CurrentUser, RegistrySubKeyDisableCmd))
            {
                _disableCmdValue = registryHelper.ReadKey(RegistryDisableCmdValueName);

                if (_disableCmdValue != null)
                {
                    Log.Info("Enabling Command Prompt.");
                    registryHelper.DeleteKey(RegistryDisableCmdValueName);
                }
                else
                {
                    Log.Info("Registry entry for enabling Command Prompt was null. No changes will be done.");
                }
            }
        }

        /// <summary>
        /// Adds 1 to 5 units on each tick, then either stops or rearms the timer with a random
        /// interval of 1000 to 4999 ms. The first interval is the fixed 2000 ms.
        /// </summary>
        private void InstallationStepTimerOnElapsed(object sender, ElapsedEventArgs e)
        {
            _additionalInstallationStep += _installationStepRandomizer.Next(1, InstallationStepMaximum + 1);
            SoftwareItem.InstallStepsProcessed = ProcessesCompleted;

            // Stopping at 195 or above keeps the timer's share below 200. For example, 194 + 5 =
            // 199, so only completion fills the last units.
            if (_additionalInstallationStep >= InstallationStepsTotalTimer - 5)
            {
                _installationStepTimer.Stop();
            }
            else
            {
                _installationStepTimer.Stop();
                _installationStepTimer.Interval = _installationTimeRandomizer.Next(InstallationTimeMinimumInMs, InstallationTimeMaximumInMs);
                _installationStepTimer.Start();
            }
        }
    }
}
