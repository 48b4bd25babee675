namespace Tobii.EyeX.Interaction.Modules.LedControl.Drawing
{
    /// <summary>
    /// Interface for simple 2D sampling patterns.
    /// </summary>
    public interface ISamplePattern
    {
        /// <summary>
        /// Total allocated samples.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Number of samples marked as "hit".
        /// </summary>
        int HitCount { get; }

        /// <summary>
        /// Number of samples marked as "hit" / Total allocated samples.
        /// </summary>
        float HitRatio { get; }

        /// <summary>
        /// Sample given a rectangular region.
        /// </summary>
        /// <param name="bounds">The region to sample.</param>
        void Sample(Bounds bounds);
    }
}
