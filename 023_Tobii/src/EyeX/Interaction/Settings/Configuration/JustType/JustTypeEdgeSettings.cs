/*
 * Exposes read-only JustType edge settings; each getter fetches a stored string by property name
 * through the base class and converts it to a typed value on every read.
 */
using System;

using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.JustType
{
    public class JustTypeEdgeSettings : SettingsBase, IFeatureSettings
    { 
        public JustTypeEdgeSettings(SettingsRoot settingsRoot) : base(settingsRoot)
        {
        }

        [Setting("True")]
        public Boolean Enabled
        {
            get
            {
                // Convert.ToBoolean accepts "True" or "False" in any case; any other text throws
                // FormatException.
                return Convert.ToBoolean(GetPropertyValue("Enabled"));
            }
        }

        [Setting("TextHighlight")]
        public VisualizationType VisualizationType
        {
            get
            {
                // Enum.Parse here is case-sensitive, so "textHighlight" or an unknown name throws
                // ArgumentException.
                return (VisualizationType)Enum.Parse(typeof(VisualizationType), GetPropertyValue("VisualizationType"));
            }
        }
    }
}
