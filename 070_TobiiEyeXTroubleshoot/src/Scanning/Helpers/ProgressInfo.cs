/*
 * Immutable progress report for one scanning step, pairing a ProgressInfoType with an optional
 * message and an optional exception; the WMI collectors use it to report errors.
 */
using System;

namespace Tobii.EyeX.Troubleshoot.Scanning.Helpers
{
    public class ProgressInfo
    {
        public ProgressInfo(ScanningSteps scanningStep, ProgressInfoType type, string message = null, Exception e = null)
        {
            Message = message;
            ScanningStep = scanningStep;
            Type = type;
            ExceptionThrown = e;
        }

        public string Message { get; }

        public ProgressInfoType Type { get; }

        public ScanningSteps ScanningStep { get; }

        public Exception ExceptionThrown { get; }
    }
}
