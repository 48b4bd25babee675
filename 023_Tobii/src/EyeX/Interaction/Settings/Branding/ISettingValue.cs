/*
 * Exposes a setting as a key paired with a string value.
 */
namespace Tobii.EyeX.Interaction.Settings.Branding
{
    public interface ISettingValue
    {
        string Key { get; }
        string Value { get; }
    }
}
