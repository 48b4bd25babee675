using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Structure
{
    /// <summary>
    ///     Represents a module of the settings structure. Is the top of a "settings tree".
    ///     A project can have only one module, and this one module can have zero or more submodules.
    ///     Modules and submodules are represented by this class.
    /// </summary>
    public class ModuleNode : SettingsNode<IModuleSettings>
    {
        /// <summary>
        /// Created by SettingsStructure for any settings object implementing IModuleSettings,
        /// whether it is the root module or a submodule.
        /// </summary>
        internal ModuleNode(IModuleSettings moduleSettings, string name, SettingsNode parentNode) : base(moduleSettings, name, parentNode)
        {
        }
    }
}
