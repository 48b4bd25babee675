namespace Tobii.EyeX.Interaction.Modules.Presence.DimScreen
{
    /// <summary>
    /// The dim type.
    /// </summary>
    public enum DimType
    {
        /// <summary>
        /// The real dim.
        /// </summary>
        RealDim,

        /// <summary>
        /// The simulated screenpad dim.
        /// </summary>
        SimulatedScreenpadDim
    }
}
