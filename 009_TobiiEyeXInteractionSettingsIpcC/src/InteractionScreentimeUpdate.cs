namespace Tobii.EyeX.Interaction.Settings.IpcContract
{
    /// <summary>
    /// Update is an untyped object, so a receiver must check Feature and cast, for example
    /// DistanceToScreen to InteractionScreentimeDistanceToScreen. A null or mismatched Update is
    /// not prevented here.
    /// </summary>
    public class InteractionScreentimeUpdate
    {
        /// <summary>
        /// Screen time feature being addressed
        /// </summary>
        public InteractionScreentimeFeature Feature;
        /// <summary>
        /// Any of the screen time update structures
        /// </summary>
        public object Update;

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public InteractionScreentimeUpdate()
        {
        }

        /// <summary>
        /// Convenience constructor
        /// </summary>
        public InteractionScreentimeUpdate(InteractionScreentimeFeature feature, object update)
        {
            // Feature and Update are set independently, so nothing guarantees the payload type
            // matches the feature.
            Feature = feature;
            Update = update;
        }
    }
}
