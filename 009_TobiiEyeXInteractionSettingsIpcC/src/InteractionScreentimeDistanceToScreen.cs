namespace Tobii.EyeX.Interaction.Settings.IpcContract
{
    /// <summary>
    /// Update telling the user distance to screen stats
    /// </summary>
    public class InteractionScreentimeDistanceToScreen
    {
        /// <summary>
        /// Measurement at this instance
        /// </summary>
        public int CurrentDistance;
        /// <summary>
        /// Average for the measured time window
        /// </summary>
        public int AverageDistance;

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public InteractionScreentimeDistanceToScreen()
        {
        }

        /// <summary>
        /// Convenience constructor
        /// </summary>
        public InteractionScreentimeDistanceToScreen(int currentDistance, int averageDistance)
        {
            // Both values are stored as given with no check that they are positive or that the
            // average relates to the current reading.
            CurrentDistance = currentDistance;
            // The unit of distance is not fixed by this type, so sender and receiver must agree on
            // it.
            AverageDistance = averageDistance;
        }
    }
}
