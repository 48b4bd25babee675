namespace Tobii.Interaction.Client
{
    /// <summary>
    /// Base for scheduling models. 
    /// </summary>
    public abstract class SchedulingModelBase : ISchedulingModel
    {
        /// <summary>
        /// Constructs a scheduling model.
        /// </summary>
        /// <param name="mode">The scheduling mode.</param>
        protected SchedulingModelBase(SchedulingMode mode)
        {
            // Fixed at construction; derived models cannot change the mode afterwards.
            Mode = mode;
        }

        /// <summary>
        /// Gets the scheduling mode.
        /// </summary>
        public SchedulingMode Mode { get; private set; }
    }
}
