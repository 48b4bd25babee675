using System;

namespace Tobii.EyeX.Interaction.Settings.Structure
{
    /// <summary>
    ///     A feature, a module or a submodule. Used by the structure to be able to know the parent-
    ///     child-relation of settings.
    /// </summary>
    public class SettingsNode
    {
        /// <summary>
        /// Parent is null only for the node built from the settings root. Name is null for that
        /// node too, because the root is not reached through a property.
        /// </summary>
        public SettingsNode(Type type, string name, SettingsNode parentNode)
        {
            Type = type;
            Name = name;
            Parent = parentNode;
        }
        public Type Type { get; }

        public SettingsNode Parent { get; }

        public string Name { get; }
    }
}
