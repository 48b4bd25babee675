namespace Tobii.EyeX.Interaction.Settings.IpcContract
{
    /// <summary>
    /// Update telling the user the amount of time backed up screening without breaks
    /// </summary>
    public class InteractionScreentimeScreenBreaks
    {
        /// <summary>
        /// Time passed since last break, in seconds
        /// </summary>
        public int TimeSinceLastBreak;
        /// <summary>
        /// Average time between breaks
        /// </summary>
        public int AverageTimeBetweenBreaks;
        /// <summary>
        /// Accumulated screen time since last break, in seconds
        /// </summary>
        public int AccumulatedScreenTime;

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public InteractionScreentimeScreenBreaks()
        {
        }

        /// <summary>
        /// Convenience constructor
        /// </summary>
        public InteractionScreentimeScreenBreaks(int timeSinceLastBreak, int averageTimeBetweenBreaks, int accumulatedScreenTime)
        {
            // No check ties TimeSinceLastBreak to AccumulatedScreenTime, so the two can differ and
            // either can be zero or negative.
            TimeSinceLastBreak = timeSinceLastBreak;
            // Unlike the other two fields, the unit of the average is not stated. Callers should
            // not assume seconds without checking the sender.
            AverageTimeBetweenBreaks = averageTimeBetweenBreaks;
            AccumulatedScreenTime = accumulatedScreenTime;
        }
    }
}
