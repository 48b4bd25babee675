/*
 * Event data reporting that a single installation step finished, carrying nothing beyond the step
 * itself.
 */
using Briteza.Bundle.Models.Installation.Steps;
using Briteza.Bundle.Models.Installation.EventArgs;

namespace Briteza.Bundle.Models.Installation.Steps.EventArgs
{
    public class InstallationStepCompletedEventArgs : InstallationProcessBaseEventArgs
    {
        public InstallationStepCompletedEventArgs(IInstallationStep step) : base(step)
        {
        }
    }
}
