/*
 * Groups tray settings. The constructor that takes a root builds the nested notification settings
 * with that same root, and the parameterless constructor leaves that property null.
 */
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.Tray
{
    public class TraySettings : SettingsBase
    {
        public TraySettings() : base(null)
        {}

        public TraySettings(SettingsRoot root) : base(root)
        {
            TrayNotitifcationSettings = new TrayNotitifcationSettings(root);
        }

        public virtual TrayNotitifcationSettings TrayNotitifcationSettings { get; }
    }
}
