namespace Tobii.EyeX.Interaction.Modules.LedControl.Drawing
{
    /// <summary>
    /// Graphics context mapped to a set of LEDs.
    /// </summary>
    public interface ILedGraphics
    {
        /// <summary>
        /// Commit shapes and backing store to update LEDs.
        /// Should not block.
        /// </summary>
        /// <param name="requestUpdate">If true and a Commit is currently pending, then this commit should pend for update.</param>
        /// <returns>True upon success.</returns>
        bool Commit(bool requestUpdate = false);
        
        /// <summary>
        /// Set anti-aliasing filter.
        /// </summary>
        AntiAliasingFilter Filter { get; set; }

        /// <summary>
        /// Drawing surface bounds in real world coordinates.
        /// </summary>
        Bounds Bounds { get; }

        /// <summary>
        /// LED count of mapped device.
        /// </summary>
        int LedCount { get; }

        /// <summary>
        /// Fill backing store with the given color.
        /// </summary>
        /// <param name="color">Desired color.</param>
        void Fill(Color color);

        /// <summary>
        /// Frame and render a shape.
        /// </summary>
        /// <param name="shape">Shape to draw.</param>
        void Draw(Shape shape);
    }
}
