/*
 * Event data marking the whole installation process as completed, carrying only the step it
 * concerns.
 */
using Briteza.Bundle.Models.Installation.Steps;

namespace Briteza.Bundle.Models.Installation.EventArgs
{
    public class InstallationProcessCompletedEventArgs : InstallationProcessBaseEventArgs
    {
        public InstallationProcessCompletedEventArgs(IInstallationStep step) : base(step)
        {
        }
    }
}
