namespace Tobii.EyeX.Interaction.Settings.Configuration.Pointers
{
    /// <summary>
    /// What starts a mouse warp; stored as its integer.
    /// </summary>
    public enum InputTrigger
    {
        /// <summary>
        /// Warps when the attention moves to another screen, with no button held.
        /// </summary>
        Automatic = 0,
        WarpLock = Automatic
    }
}
