namespace Tobii.EyeX.Interaction.Settings.Framework
{
    /// <summary>
    /// A settings class that switches something on or off: a module or a feature.
    /// </summary>
    public interface ISettingsPart
    {
        bool Enabled { get; }
    }

    /// <summary>
    /// A module or submodule of the settings tree; features below it run only while it is enabled.
    /// </summary>
    public interface IModuleSettings : ISettingsPart
    {
    }

    /// <summary>
    /// A feature of the settings tree, a leaf of the structure.
    /// </summary>
    public interface IFeatureSettings : ISettingsPart
    {
    }
}
