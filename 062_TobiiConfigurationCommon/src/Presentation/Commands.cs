using System.Windows.Input;

namespace Tobii.Configuration.Common.Presentation
{
    /// <summary>
    ///     Commands used to communicate between views and viewmodels.
    /// </summary>
    public static class Commands
    {
        /// <summary>
        /// The first argument is the display text, the second the command name. Bindings match on
        /// this instance, not on the name.
        /// </summary>
        private static readonly RoutedUICommand CalibrateCommand = new("Calibrate", "Calibrate", typeof(Commands));
        private static readonly RoutedUICommand IdentifyMonitorCommand = new("IdentifyMonitor", "IdentifyMonitor", typeof(Commands));
        private static readonly RoutedUICommand MapToScreenCommand = new("StartStandardMapping", "StartStandardMapping", typeof(Commands));
        private static readonly RoutedUICommand RefreshCommand = new("Refresh", "Refresh", typeof(Commands));
        private static readonly RoutedUICommand BackCommand = new("Back", "Back", typeof(Commands));
        private static readonly RoutedUICommand NextCommand = new("Next", "Next", typeof(Commands));
        private static readonly RoutedUICommand ActivateCommand = new("Activate", "Activate", typeof(Commands));
        private static readonly RoutedUICommand RetryCommand = new("Retry", "Retry", typeof(Commands));
        private static readonly RoutedUICommand DoneCommand = new("Done", "Done", typeof(Commands));
        private static readonly RoutedUICommand DuplicatedMonitorSelectedCommand = new("DuplicatedMonitorSelected", "DuplicatedMonitorSelected", typeof(Commands));

        /// <summary>
        ///     Command for when the user wants to calibrate.
        /// </summary>
        public static RoutedCommand Calibrate => CalibrateCommand;

        /// <summary>
        ///     Command for when the user wants to map the eyetracker to the screen.
        /// </summary>
        public static RoutedUICommand MapToScreen => MapToScreenCommand;

        /// <summary>
        ///     Command for when the user wants to identify a monitor.
        /// </summary>
        public static RoutedUICommand IdentifyMonitor => IdentifyMonitorCommand;

        /// <summary>
        ///     Command for when the user wants to refresh.
        /// </summary>
        public static RoutedUICommand Refresh => RefreshCommand;

        /// <summary>
        ///     Command for when the app is being activated
        /// </summary>
        public static RoutedUICommand Activate => ActivateCommand;

        /// <summary>
        ///     Command for when the user wants to go to next step during a combined calibration/map to screen guide.
        /// </summary>
        public static RoutedUICommand Next => NextCommand;

        /// <summary>
        ///     Command for when the user wants to go back a step during a combined calibration/map to screen guide.
        /// </summary>
        public static RoutedUICommand Back => BackCommand;

        /// <summary>
        ///     Command for when the user wants to retry during a combined calibration/map to screen guide.
        /// </summary>
        public static RoutedUICommand Retry => RetryCommand;

        /// <summary>
        ///     Gets a RoutedUICommand when calibration/map to screen guide is done.
        /// </summary>
        public static RoutedUICommand Done => DoneCommand;

        /// <summary>
        /// Follows the same pattern as the others: one shared instance, created when the class is
        /// first used, for views and viewmodels to bind to.
        /// </summary>
        public static RoutedUICommand DuplicatedMonitorSelected => DuplicatedMonitorSelectedCommand;
    }
}
