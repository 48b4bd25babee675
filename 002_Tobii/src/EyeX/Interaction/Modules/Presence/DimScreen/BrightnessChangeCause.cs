namespace Tobii.EyeX.Interaction.Modules.Presence.DimScreen
{
    /// <summary>
    /// The cause of brightness change.
    /// </summary>
    public enum BrightnessChangeCause
    {
        /// <summary>
        /// Animation.
        /// </summary>
        Animation,

        /// <summary>
        /// Reset.
        /// </summary>
        Reset
    }
}
