/*
 * Runs a list of installation steps one at a time in phase order and turns their events into
 * process-wide events. Start launches the first step, and each step's Completed event starts the
 * next one. A step's Failed event, or an exception thrown by its Start, rolls back the steps begun
 * so far and then raises StepFailed and Failed. Step work runs on thread-pool tasks, so the
 * handlers run on whatever thread a step raises from, and _progressionLock guards the step index
 * and the rollback flag. Steps are added before Start, and Dispose detaches and disposes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Briteza.Bundle.Models.CommandLine;
using Briteza.Bundle.Models.Installation.EventArgs;
using Briteza.Bundle.Models.Installation.Steps;
using Briteza.Bundle.Models.Installation.Steps.EventArgs;
using Briteza.Bundle.Models.Logging;
using Briteza.Bundle.Utils;

namespace Briteza.Bundle.Models.Installation
{
    public class InstallationProcess : DisposableBase, IInstallationProcess
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Guards _currentStep and _isRollingBack across the caller's thread and the threads that
        /// step events arrive on.
        /// </summary>
        private readonly object _progressionLock;
        private readonly CommandLineArguments _commandLineArguments;
        /// <summary>
        /// Index into _installationSteps of the step now running; -1 means no run is active, which
        /// Start checks and which Rollback and completion restore.
        /// </summary>
        private int _currentStep;
        /// <summary>
        /// Once Rollback sets it, it stays set until the next Start, so late events from any step
        /// are dropped and no further step is launched.
        /// </summary>
        private bool _isRollingBack;
        private List<IInstallationStep> _installationSteps;

        public InstallationProcess(CommandLineArguments commandLineArguments, ILogger logger)
        {
            _commandLineArguments = commandLineArguments;
            _logger = logger;
            _progressionLock = new object();
            _installationSteps = new List<IInstallationStep>();
            _currentStep = -1;
        }

        public event EventHandler<InstallationStepProgressEventArgs> StepProgress;

        public event EventHandler<InstallationStepFailedEventArgs> StepFailed;

        public event EventHandler<InstallationStepCompletedEventArgs> StepCompleted;

        public event EventHandler<InstallationProcessProgressEventArgs> Progress;

        public event EventHandler<InstallationProcessFailedEventArgs> Failed;

        public event EventHandler<InstallationProcessCompletedEventArgs> Completed;

        public IEnumerable<IInstallationStep> Steps => _installationSteps;

        public void AddStep(IInstallationStep installationStep)
        {
            installationStep.Progress += OnInstallationStepProgress;
            installationStep.Failed += OnInstallationStepFailed;
            installationStep.Completed += OnInstallationStepCompleted;
            _installationSteps.Add(installationStep);

            // The list is re-sorted after each addition, so steps run by ascending Phase whatever
            // order they are added in; OrderBy is stable, so steps of the same phase keep their
            // insertion order.
            _installationSteps = _installationSteps.OrderBy(step => step.Phase).ToList();

            _logger.Information($"Added installation step: {installationStep.Name}");
        }

        public void Start()
        {
            lock (_progressionLock)
            {
                if (!_installationSteps.Any())
                {
                    throw new InvalidOperationException("You must define at least one installation step!");
                }

                // Blocks a second concurrent run; a finished or rolled-back run has reset the
                // index to -1, so Start is accepted again.
                if (_currentStep >= 0)
                {
                    _logger.Warning("Installation process is already running, can't start again.");
                    return;
                }

                _logger.Information("Starting installation process.");
                _currentStep = -1;
                _isRollingBack = false;
                // The lock is reentrant on the same thread, so StartNextStep can take it again;
                // null means no step has completed yet.
                StartNextStep(null);
            }
        }

        public void Rollback()
        {
            try
            {
                // With NoRollback set, no step is rolled back, but the finally block still resets
                // the index so the process counts as stopped.
                if (_commandLineArguments.NoRollback)
                {
                    _logger.Information("Won't perform rollback since the \"NoRollback\" command line argument is true");
                    return;
                }

                lock (_progressionLock)
                {
                    // Set before the index check so that events from steps still running are
                    // ignored from now on, even when there is nothing to roll back.
                    _isRollingBack = true;

                    if (_currentStep < 0)
                    {
                        _logger.Information("Won't perform rollback since installation process hasn't started.");
                        return;
                    }

                    _logger.Information("Performing rollback.");
                    try
                    {
                        // Walks back from the current step, including the one that failed, to the
                        // first. Example: a failure at index 2 rolls back steps 2, 1 and 0 in that
                        // order. An exception from any step's Rollback ends the loop, so the
                        // earlier steps are then not rolled back.
                        for (var i = _currentStep; i >= 0; i--)
                        {
                            var installationStep = _installationSteps[i];
                            if (installationStep != null)
                            {
                                _logger.Information($"Rolling back: {installationStep.Name}");
                                installationStep.Rollback();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.Error("Failed to perform rollback!", e);
                    }
                }
            }
            finally
            {
                // Runs on every path, including the NoRollback return, so Start is accepted again
                // afterwards.
                _currentStep = -1;
            }
        }

        protected override void Dispose(bool disposeManaged)
        {
            base.Dispose(disposeManaged);
            if (disposeManaged)
            {
                // Handlers are detached before each step is disposed, so events a step raises
                // during or after its disposal no longer reach this process.
                foreach (var step in _installationSteps)
                {
                    step.Progress -= OnInstallationStepProgress;
                    step.Failed -= OnInstallationStepFailed;
                    step.Completed -= OnInstallationStepCompleted;
                    _logger.Information($"Disposing installation step: {step.Name}");
                    step.Dispose();
                }

                _installationSteps.Clear();
            }
        }

        private void StartNextStep(IInstallationStep currentStep)
        {
            IInstallationStep installationStep;
            lock (_progressionLock)
            {
                if (_isRollingBack)
                {
                    _logger.Information("Won't start next step since a rollback is in progress.");
                    return;
                }

                // Advances first and then checks the bound. Example: with 3 steps, a completion at
                // index 2 moves the index to 3, which ends the run, resets the index to -1 and
                // raises Completed carrying the last step.
                _currentStep++;
                if (_currentStep >= Steps.Count())
                {
                    _logger.Information("Completed installation process.");
                    _currentStep = -1;
                    Completed?.Invoke(this, new InstallationProcessCompletedEventArgs(currentStep));
                    return;
                }

                installationStep = _installationSteps[_currentStep];
                // Progress and Completed are raised while the lock is held, so any step event
                // arriving meanwhile from another thread waits until their subscribers return.
                Progress?.Invoke(this, new InstallationProcessProgressEventArgs(installationStep, _currentStep));
                // The log shows a one-based position, so index 0 of 4 steps prints "(1 / 4)",
                // while the Progress event carries the zero-based index.
                _logger.Information($"Starting installation step ({_currentStep + 1} / {Steps.Count()}): {installationStep.Name}");

                // The step runs on the thread pool, so this method returns and releases the lock
                // without waiting; the step reports back only through its events.
                Task.Run(() =>
                {
                    try
                    {
                        installationStep.Start();
                    }
                    catch (Exception e)
                    {
                        _logger.Error($"Failed to start installation step: {installationStep.Name}", e);
                        // A throwing Start is handled like a reported failure, with
                        // ErrorCode.Unknown and no error data or exception attached, which
                        // triggers the rollback.
                        OnInstallationStepFailed(this, new InstallationStepFailedEventArgs(installationStep, ErrorCode.Unknown, null, null));
                    }
                });
            }
        }

        private void OnInstallationStepProgress(object sender, InstallationStepProgressEventArgs args)
        {
            lock (_progressionLock)
            {
                // The lock covers only the flag check; the events below are raised outside it.
                if (_isRollingBack)
                {
                    _logger.Information($"Progress from installation step \"{args.Step.Name}\" is ignored since a rollback is in progress.");
                    return;
                }
            }

            StepProgress?.Invoke(this, args);
        }

        private void OnInstallationStepFailed(object sender, InstallationStepFailedEventArgs args)
        {
            lock (_progressionLock)
            {
                if (_isRollingBack)
                {
                    _logger.Information($"Failure from installation step \"{args.Step.Name}\" is ignored since a rollback is in progress.");
                    return;
                }
            }

            _logger.Error($"Installation step failed: {args.Step.Name} [Error Code = {args.ErrorCode} ({(int)args.ErrorCode}), Error Data = {string.Join(", ", args.ErrorData ?? Array.Empty<string>())}, Error = {args.Exception}]");
            // Rollback runs before StepFailed and Failed are raised, so their subscribers see the
            // process already stopped with its index at -1.
            Rollback();

            StepFailed?.Invoke(this, args);
            Failed?.Invoke(this, new InstallationProcessFailedEventArgs(args));
        }

        private void OnInstallationStepCompleted(object sender, InstallationStepCompletedEventArgs args)
        {
            lock (_progressionLock)
            {
                if (_isRollingBack)
                {
                    _logger.Information($"Completion from installation step \"{args.Step.Name}\" is ignored since a rollback is in progress.");
                    return;
                }
            }

            _logger.Information($"Installation step completed: {args.Step.Name}");

            StepCompleted?.Invoke(this, args);
            // The completed step is passed on so that, after the last step, the process-wide
            // Completed event can report it.
            StartNextStep(args.Step);
        }
    }
}
