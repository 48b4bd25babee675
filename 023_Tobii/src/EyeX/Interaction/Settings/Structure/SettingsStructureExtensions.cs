using System;

namespace Tobii.EyeX.Interaction.Settings.Structure
{
    /// <summary>
    ///     A class containing extensions method to <see cref="SettingsStructure" />.
    /// </summary>
    public static class SettingsStructureExtensions
    {
        /// <summary>
        ///     Gets the parent <see cref="ModuleNode" /> for the provided type.
        /// </summary>
        /// <param name="structure">The instance of <see cref="SettingsStructure" /> from which we will get the instance of <see cref="ModuleNode" />.</param>
        /// <param name="type">The type for which we want to get the parent <see cref="ModuleNode" />.</param>
        /// <returns>The parent of the provided type. May or may not be a submodule. Null if parent cannot be found.</returns>
        public static ModuleNode GetParentModuleNode(this SettingsStructure structure, Type type)
        {
            SettingsNode node;
            if (structure.Settings.TryGetValue(type, out node))
            {
                // Returns null when the type has no parent, or when the parent is a plain node or
                // a feature rather than a module.
                return node.Parent as ModuleNode;
            }

            return null;
        }
    }
}
