/*
 * Appends the process's Windows session id to a fixed identifier, so session 1 gets a name ending
 * "_1" and its own instance.
 */
using System;

namespace Tobii.GazeSelection.Startup
{
    public static class UniqueId
    {
        public const string GazeSelection = "4B794FF5-B19A-4F67-A24C-BA030600933D";

        public static string GazeSelectionSession
        {
            get
            {
                var sessionId = System.Diagnostics.Process.GetCurrentProcess().SessionId;
                return String.Format("{0}_{1}", GazeSelection, sessionId);
            }
        }
    }
}
