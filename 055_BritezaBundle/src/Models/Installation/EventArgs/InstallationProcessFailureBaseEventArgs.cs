/*
 * Failure event data holding the step, an error code, optional error strings and an optional
 * exception, all set once at construction. The constructor is protected, so instances come only
 * from subclasses such as the step and process failure events.
 */
using System;
using System.Collections.Generic;
using Briteza.Bundle.Models.Installation.Steps;

namespace Briteza.Bundle.Models.Installation.EventArgs
{
    public class InstallationProcessFailureBaseEventArgs : InstallationProcessBaseEventArgs
    {
        protected InstallationProcessFailureBaseEventArgs(IInstallationStep step, ErrorCode errorCode, IEnumerable<string> errorData,
                                                          Exception exception) : base(step)
        {
            ErrorData = errorData;
            Exception = exception;
            ErrorCode = errorCode;
        }

        public ErrorCode ErrorCode { get; }
        public IEnumerable<string> ErrorData { get; }
        public Exception Exception { get; }
    }
}
