using System;
using System.Collections.Generic;
using Briteza.Bundle.Models.Installation.EventArgs;
using Briteza.Bundle.Models.Installation.Steps;
using Briteza.Bundle.Models.Installation.Steps.EventArgs;

namespace Briteza.Bundle.Models.Installation
{
    /// <summary>
    /// Runs the installation steps in phase order and rolls them back on failure.
    /// </summary>
    public interface IInstallationProcess : IDisposable
    {
        event EventHandler<InstallationStepProgressEventArgs> StepProgress;

        event EventHandler<InstallationStepFailedEventArgs> StepFailed;

        event EventHandler<InstallationStepCompletedEventArgs> StepCompleted;

        event EventHandler<InstallationProcessProgressEventArgs> Progress;

        event EventHandler<InstallationProcessFailedEventArgs> Failed;

        event EventHandler<InstallationProcessCompletedEventArgs> Completed;

        IEnumerable<IInstallationStep> Steps { get; }

        void AddStep(IInstallationStep installationStep);

        void Start();

        void Rollback();
    }
}
