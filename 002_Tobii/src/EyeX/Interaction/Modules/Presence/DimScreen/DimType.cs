namespace Tobii.EyeX.Interaction.Modules.Presence.DimScreen
{
    /// <summary>
    /// Screen dim type.
    /// </summary>
    public enum DimType
    {
        /// <summary>
        /// Real dim.
        /// </summary>
        RealDim,

        /// <summary>
        /// Simulated screenpad dim.
        /// </summary>
        SimulatedScreenpadDim
    }
}
