using System;
using Briteza.Bundle.Models.Installation.Steps.EventArgs;

namespace Briteza.Bundle.Models.Installation.Steps
{
    /// <summary>
    /// One step of the installation; it reports its end through Completed or Failed.
    /// </summary>
    public interface IInstallationStep : IDisposable
    {
        event EventHandler<InstallationStepProgressEventArgs> Progress;

        event EventHandler<InstallationStepFailedEventArgs> Failed;

        event EventHandler<InstallationStepCompletedEventArgs> Completed;

        string Name { get; }

        InstallationPhase Phase { get; }

        void Start();

        void Rollback();
    }
}
