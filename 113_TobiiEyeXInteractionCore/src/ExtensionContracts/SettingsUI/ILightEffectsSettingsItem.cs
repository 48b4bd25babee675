using Tobii.EyeX.Interaction.Settings.UI.ViewModels.SettingsItem;

namespace Tobii.EyeX.Interaction.Settings.UI.ExtensionContracts
{
    /// <summary>
    /// The settings UI's keyboard light effects section; the plug-in
    /// (Tobii.EyeX.Interaction.Extensions2) builds it.
    /// </summary>
    public interface ILightEffectsSettingsItem
    {
        ISettingItemParentDetailed GetLightEffectsSettingsItems();
    }
}
