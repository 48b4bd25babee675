/*
 * Exception type for screen plane parse failures, derived from FormatException so that existing
 * format-error handlers also catch it.
 */
using System;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    public class ScreenPlaneParseException : FormatException
    {
        public ScreenPlaneParseException(string message) : base(message) { }
        public ScreenPlaneParseException(string message, Exception innerException) : base(message, innerException) { }
    }
}
