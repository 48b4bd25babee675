using System.Diagnostics;

namespace Tobii.EyeX.Interaction.Settings.Structure
{
    /// <summary>
    ///     A settings node that has an instance of the settings class.
    /// </summary>
    [DebuggerDisplay("{Type.Name}")]
    public class SettingsNode<T> : SettingsNode
    {
        /// <summary>
        /// The node is keyed on the runtime type of the instance, not on T, so a derived settings
        /// class gets its own entry. A null instance throws here.
        /// </summary>
        public SettingsNode(T instance, string name, SettingsNode parent) : base(instance.GetType(), name, parent)
        {
            Instance = instance;
        }

        /// <summary>
        ///     Gets the instance of the actual settings container.
        ///     I.e. will not have the actual settings values.
        /// </summary>
        public T Instance { get; }
    }
}
