/*
 * Turns a step's failure event into a process failure event by passing along its step, error code,
 * error data and exception.
 */
using Briteza.Bundle.Models.Installation.Steps.EventArgs;

namespace Briteza.Bundle.Models.Installation.EventArgs
{
    public class InstallationProcessFailedEventArgs : InstallationProcessFailureBaseEventArgs
    {
        public InstallationProcessFailedEventArgs(InstallationStepFailedEventArgs args) : base(args.Step, args.ErrorCode,
                                                                                               args.ErrorData, args.Exception)
        {
        }
    }
}
