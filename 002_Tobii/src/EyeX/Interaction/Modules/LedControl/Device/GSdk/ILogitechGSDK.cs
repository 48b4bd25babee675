/*
 * Declares lighting calls: init and shutdown, save and restore, and setting one key's red, green
 * and blue percentages by key code.
 */
namespace Tobii.EyeX.Interaction.Modules.LedControl.Device.GSdk
{
    internal interface ILogitechGsdk
    {
        bool LogiLedInit();

        void LogiLedShutdown();

        bool LogiLedSaveCurrentLighting();

        bool LogiLedRestoreLighting();

        bool LogiLedSetLightingForKeyWithHidCode(int keyCode, int redPercentage, int greenPercentage, int bluePercentage);
    }
}
