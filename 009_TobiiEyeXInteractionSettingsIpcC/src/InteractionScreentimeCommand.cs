namespace Tobii.EyeX.Interaction.Settings.IpcContract
{
    /// <summary>
    /// A feature for screen time session
    /// </summary>
    public enum InteractionScreentimeFeature
    {
        /// <summary>
        /// Enum values have no explicit numbers, so ScreenBreaks is 0, DistanceToScreen 1 and
        /// Movement 2. Reordering or inserting members changes what an integer value means across
        /// processes.
        /// </summary>
        ScreenBreaks,
        DistanceToScreen,
        Movement
    }
    
    /// <summary>
    /// Carried on the ScreenTimeCommand state path. A default-constructed command is ScreenBreaks
    /// with RunUpdates, since both enums default to their first member.
    /// </summary>
    public class InteractionScreentimeCommand
    {
        /// <summary>
        /// Screen time feature being addressed
        /// </summary>
        public InteractionScreentimeFeature Feature;
        /// <summary>
        /// starting or halting updates
        /// </summary>
        public InteractionScreentimeCommandAction CommandAction;

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public InteractionScreentimeCommand()
        {
        }

        /// <summary>
        /// Convenience constructor
        /// </summary>
        public InteractionScreentimeCommand(InteractionScreentimeFeature feature, InteractionScreentimeCommandAction commandAction)
        {
            // Assigned as given with no range check, so an undefined enum value cast from an
            // integer passes through unchanged.
            Feature = feature;
            CommandAction = commandAction;
        }
    }

    /// <summary>
    /// Actions that can be executed on the screen time feature
    /// </summary>
    public enum InteractionScreentimeCommandAction
    {
        /// <summary>
        /// Starts the screen time updates
        /// </summary>
        RunUpdates,
        /// <summary>
        /// Halts the screen time updates
        /// </summary>
        HaltUpdates,
        Start = RunUpdates,
        Stop = HaltUpdates
    }
}
