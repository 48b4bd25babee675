namespace Tobii.EyeX.Interaction.Settings.IpcContract
{
    /// <summary>
    /// These strings are matched exactly by both processes. Renaming one on only one side silently
    /// stops that channel.
    /// </summary>
    public static class InteractionScreentimeStatePaths
    {
        /// <summary>
        /// State path for state containing Screen time commands
        /// </summary>
        /// <remarks>
        /// State content type is InteractionScreentimeCommand
        /// </remarks>
        public const string ScreenTimeCommand = "signal.screentime.command";

        /// <summary>
        /// State path for state containing screen time updates of screen breaks
        /// </summary>
        /// <remarks>
        /// State content type is InteractionScreentimeScreenBreaks
        /// </remarks>
        public const string ScreenTimeScreenBreaks = "signal.screentime.update.screenbreaks";

        /// <summary>
        /// State path for state containing distance to screen update
        /// </summary>
        /// <remarks>
        /// State content type is InteractionScreentimeDistanceToScreen
        /// </remarks>
         public const string ScreenTimeDistanceToScreenUpdate = "signal.screentime.update.distancetoscreen";

        /// <summary>
        /// State path for state containing movement update
        /// </summary>
        /// <remarks>
        /// State content type is InteractionScreentimeMovement
        /// </remarks>
        public const string ScreenTimeMovementUpdate = "signal.screentime.update.movement";
    }
}
