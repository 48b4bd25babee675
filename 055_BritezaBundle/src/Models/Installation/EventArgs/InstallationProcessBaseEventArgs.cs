/*
 * Base event data for installation events, holding the step the event concerns, fixed once at
 * construction.
 */
using Briteza.Bundle.Models.Installation.Steps;

namespace Briteza.Bundle.Models.Installation.EventArgs
{
    public abstract class InstallationProcessBaseEventArgs : System.EventArgs
    {
        protected InstallationProcessBaseEventArgs(IInstallationStep step)
        {
            Step = step;
        }

        public IInstallationStep Step { get; }
    }
}
