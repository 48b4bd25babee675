/*
 * Progress event for the installation process, pairing the step being reported with its step
 * number as given by whoever raises the event.
 */
using Briteza.Bundle.Models.Installation.Steps;

namespace Briteza.Bundle.Models.Installation.EventArgs
{
    public class InstallationProcessProgressEventArgs : InstallationProcessBaseEventArgs
    {
        public InstallationProcessProgressEventArgs(IInstallationStep step, int installationStepNumber) : base(step)
        {
            InstallationStepNumber = installationStepNumber;
        }

        public int InstallationStepNumber { get; }
    }
}
