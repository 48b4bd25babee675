namespace Tobii.GazeSelection.Common.Application
{
    using System;

    /// <summary>
    /// An application that can start itself anew (e.g. after a language change).
    /// </summary>
    public interface IRestartable
    {
        /// <param name="message">Why the application restarts; written to the log.</param>
        void Restart(string message);
    }

    /// <summary>
    /// Thrown on request (-CRASHBURN) to exercise the crash handling.
    /// </summary>
    [Serializable]
    public class ForcedCrashException : Exception
    {
        public ForcedCrashException()
            : base("Crash forced by request.")
        {
        }
    }
}
