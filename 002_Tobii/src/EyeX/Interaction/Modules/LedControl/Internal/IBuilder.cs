namespace Tobii.EyeX.Interaction.Modules.LedControl.Internal
{
    /// <summary>
    /// Builder interface.
    /// </summary>
    /// <typeparam name="T">Builder result type.</typeparam>
    public interface IBuilder<out T>
    {
        /// <summary>
        /// Builds result.
        /// </summary>
        /// <returns>Result.</returns>
        T Build();
    }
}
