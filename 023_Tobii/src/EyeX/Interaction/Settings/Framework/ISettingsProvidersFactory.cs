namespace Tobii.EyeX.Interaction.Settings.Framework
{
    /// <summary>
    /// Creates the providers of a SettingsRoot; the first one holding a value wins.
    /// </summary>
    public interface ISettingsProvidersFactory
    {
        ISettingsProvider[] CreatePrioritizedProviders();
    }
}
