namespace Tobii.EyeX.Interaction.Modules.LedControl.Drawing
{
    /// <summary>
    /// Supported anti-aliasing filter types.
    /// </summary>
    public enum AntiAliasingFilter
    {
        /// <summary>
        /// Nearest point takes one sample per LED; the others average several samples.
        /// </summary>
        NearestPointFilter,
        SuperSamplingBoxFilter,
        SuperSamplingDiamondFilter,
        SuperSamplingGridFilter
    }
}
