namespace Tobii.EyeX.Interaction.Settings.Configuration.Pointers
{
    /// <summary>
    /// Where a multi-monitor warp puts the cursor; stored as its integer.
    /// </summary>
    public enum MonitorWarpTarget
    {
        /// <summary>
        /// Back where the cursor last left that screen.
        /// </summary>
        Last = 1,
        Restore = Last
    }
}
