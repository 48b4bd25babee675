/*
 * Event data for a failed installation step; only the error code is required, while error data and
 * exception default to null, as in calls that report a bare error code.
 */
using System;
using System.Collections.Generic;
using Briteza.Bundle.Models.Installation.Steps;
using Briteza.Bundle.Models.Installation.EventArgs;

namespace Briteza.Bundle.Models.Installation.Steps.EventArgs
{
    public class InstallationStepFailedEventArgs : InstallationProcessFailureBaseEventArgs
    {
        public InstallationStepFailedEventArgs(IInstallationStep step, ErrorCode errorCode,
                                               IEnumerable<string> errorData = null, Exception exception = null)
            : base(step, errorCode, errorData, exception)
        {
        }
    }
}
