namespace Tobii.Interaction.Client
{
    /// <summary>
    /// Provides a basic scheduling model to be used with the <see cref="Host"/>.
    /// Use <see cref="SchedulingModelBase"/> as base to create custom scheduling models.
    /// </summary>
    /// <example>
    /// var scheduling = new BasicSchedulingModel(SchedulingMode.Direct);
    /// </example>
    public class BasicSchedulingModel : SchedulingModelBase
    {
        /// <summary>
        /// Constructs a scheduling model.
        /// </summary>
        /// <param name="mode">The scheduling mode.</param>
        public BasicSchedulingModel(SchedulingMode mode) : base(mode)
        {
        }

        /// <summary>
        /// Constructs a basic scheduling model that uses Direct mode, which means that the 
        /// client is responsible for calling the scheduling functions in 
        /// <see cref="Host.Device"/> from inside a loop. This scheduling model typically
        /// needs no customization.
        /// </summary>
        public BasicSchedulingModel() : this(SchedulingMode.Direct)
        {
        }
    }
}
