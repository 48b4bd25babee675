namespace Tobii.EyeX.Interaction.Core
{
    /// <summary>
    /// The keyboard light colour module; the plug-in (Tobii.EyeX.Interaction.Extensions2) binds a
    /// module that registers no features.
    /// </summary>
    public interface IKeyboardLightColorModule : IModule
    {
    }
}
