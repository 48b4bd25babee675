/*
 * Base class for installation steps: subclasses implement Start and Rollback and report back
 * through the protected Raise methods, which fire the events the installation process subscribes
 * to. A step's Name is its runtime class name, and its Phase sets where it runs in the process
 * ordering.
 */
using System;
using Briteza.Bundle.Models.Installation.Steps.EventArgs;
using Briteza.Bundle.Models.Logging;
using Briteza.Bundle.Utils;

namespace Briteza.Bundle.Models.Installation.Steps
{
    public abstract class InstallationStepBase : DisposableBase, IInstallationStep
    {
        protected InstallationStepBase(ILogger logger, InstallationPhase phase)
        {
            Logger = logger;
            Phase = phase;
        }

        public event EventHandler<InstallationStepProgressEventArgs> Progress;

        public event EventHandler<InstallationStepFailedEventArgs> Failed;

        public event EventHandler<InstallationStepCompletedEventArgs> Completed;

        public string Name => GetType().Name;

        public InstallationPhase Phase { get; }

        protected ILogger Logger { get; }

        /// <summary>
        /// The process calls this on a thread-pool task and moves on only when the step raises
        /// Completed or Failed; an exception thrown here counts as a failure.
        /// </summary>
        public abstract void Start();

        public abstract void Rollback();

        protected void RaiseProgress(InstallationStepProgressEventArgs args)
        {
            Progress?.Invoke(this, args);
        }

        protected void RaiseFailed(InstallationStepFailedEventArgs args)
        {
            Failed?.Invoke(this, args);
        }

        protected void RaiseCompleted(InstallationStepCompletedEventArgs args)
        {
            Completed?.Invoke(this, args);
        }
    }
}
