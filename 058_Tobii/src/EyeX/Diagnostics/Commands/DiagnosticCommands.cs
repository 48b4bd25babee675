using System.Windows.Input;

namespace Tobii.EyeX.Diagnostics.Commands
{
    /// <summary>
    /// The collection of commands that can be invoked from various parts of the Diagnstics Utility.
    /// </summary>
    public static class DiagnosticCommands
    {
        /// <summary>
        /// Command that will invoke the eyetracking test command.
        /// </summary>
        public static RoutedUICommand TestEyeTracking
        {
            // Every get returns the same static instance, so bindings and command handlers compare
            // equal.
            get { return TestEyeTrackingCommand; }
        }

        /// <summary>
        /// Command that will invoke the position guide.
        /// </summary>
        public static RoutedUICommand PositionGuide
        {
            get { return PositionGuideCommand; }
        }

        /// <summary>
        /// Command that will launch the FAQ.
        /// </summary>
        public static RoutedUICommand LaunchFaq
        {
            get { return LaunchFaqCommand; }
        }

        /// <summary>
        /// The first argument is the display text and the second is the command name. Both are
        /// registered with DiagnosticCommands as the owner type.
        /// </summary>
        private static readonly RoutedUICommand TestEyeTrackingCommand = new RoutedUICommand("TestEyeTracking", "TestEyeTracking", typeof(DiagnosticCommands));
        private static readonly RoutedUICommand PositionGuideCommand = new RoutedUICommand("PositionGuide", "PositionGuide", typeof(DiagnosticCommands));
        private static readonly RoutedUICommand LaunchFaqCommand = new RoutedUICommand("LaunchFaq", "LaunchFaq", typeof(DiagnosticCommands));
    }
}
