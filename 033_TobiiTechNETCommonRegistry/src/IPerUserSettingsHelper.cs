/*
 * Reads and writes a per-user boolean setting; reads may return null.
 */
namespace Tobii.Tech.NETCommon.Registry
{
    public interface IPerUserSettingsHelper
    {
        bool? GetPerUserBooleanSetting(string setting);
        void SetPerUserBooleanSetting(string setting, bool value);
    }
}
