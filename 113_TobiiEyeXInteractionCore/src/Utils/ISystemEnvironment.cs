namespace Tobii.EyeX.Interaction.Core.Utils
{
    /// <summary>
    /// Provides access to various environmental values via a mockable interface.
    /// </summary>
    public interface ISystemEnvironment
    {
        /// <summary>
        /// Milliseconds since system start; the value wraps around, so compare ticks by
        /// subtraction.
        /// </summary>
        int TickCount { get; }
    }
}
