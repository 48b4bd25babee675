/*
 * Progress event for a single step, optionally carrying strings naming the item just handled, such
 * as a resource name or file path; Data may be null.
 */
using System.Collections.Generic;
using Briteza.Bundle.Models.Installation.Steps;
using Briteza.Bundle.Models.Installation.EventArgs;

namespace Briteza.Bundle.Models.Installation.Steps.EventArgs
{
    public class InstallationStepProgressEventArgs : InstallationProcessBaseEventArgs
    {
        public InstallationStepProgressEventArgs(IInstallationStep step, IEnumerable<string> data = null) : base(step)
        {
            Data = data;
        }

        public IEnumerable<string> Data { get; }
    }
}
