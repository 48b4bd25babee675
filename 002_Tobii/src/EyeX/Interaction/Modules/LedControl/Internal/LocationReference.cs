namespace Tobii.EyeX.Interaction.Modules.LedControl.Internal
{
    /// <summary>
    /// Simple enum to describe current position reference.
    /// </summary>
    internal enum LocationReference
    {
        /// <summary>
        /// Tells which corner or centre a position is measured from.
        /// </summary>
        TopLeft,
        TopRight,
        BottomRight,
        BottomLeft,
        Center
    }
}
