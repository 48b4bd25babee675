/*
 * Test step that blocks the calling thread for a set time, then raises either a failure with
 * preset error details or completion; rollback does nothing. Which of the two outcomes it raises
 * is fixed by the constructor used.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Briteza.Bundle.Models.Logging;
using Briteza.Bundle.Models.Installation.Steps.EventArgs;

namespace Briteza.Bundle.Models.Installation.Steps.Dummy
{
    public class DummyInstallationStep : InstallationStepBase
    {
        private readonly ErrorCode _errorCode;
        private readonly IEnumerable<string> _errorData;
        private readonly Exception _exception;
        private readonly bool _fails;
        private readonly int _processingTime;

        /// <summary>
        /// Failing variant: the chained constructor runs first and sets _fails to false, so this
        /// body must set it to true afterwards; error data and exception may stay null.
        /// </summary>
        public DummyInstallationStep(ILogger logger, InstallationPhase installationPhase, int processingTime, ErrorCode errorCode,
                                     IEnumerable<string> errorData = null, Exception exception = null) : this(logger, installationPhase,
                                                                                                              processingTime)
        {
            _fails = true;

            _errorCode = errorCode;
            _errorData = errorData;
            _exception = exception;
        }

        public DummyInstallationStep(ILogger logger, InstallationPhase installationPhase, int processingTime) : base(logger,
                                                                                                                     installationPhase)
        {
            _processingTime = processingTime;
            _fails = false;
        }

        public override void Start()
        {
            // processingTime is in milliseconds and blocks the thread Start was called on; exactly
            // one of the two events is raised afterwards.
            Thread.Sleep(_processingTime);

            if (_fails)
            {
                RaiseFailed(new InstallationStepFailedEventArgs(this, _errorCode, _errorData, _exception));
                return;
            }

            RaiseCompleted(new InstallationStepCompletedEventArgs(this));
        }

        public override void Rollback()
        {
        }
    }
}
