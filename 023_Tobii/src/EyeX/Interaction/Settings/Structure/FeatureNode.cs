using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Structure
{
    /// <summary>
    ///     Represents a feature of the settings structure.
    /// </summary>
    public class FeatureNode : SettingsNode<IFeatureSettings>
    {
        /// <summary>
        /// Only SettingsStructure creates feature nodes. Discovery stops at a feature, so a feature
        /// never has child nodes.
        /// </summary>
        internal FeatureNode(IFeatureSettings featureSettings, string name, SettingsNode parentNode) : base(featureSettings, name, parentNode)
        {
        }
    }
}
