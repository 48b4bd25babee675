/*
 * Named light zones: four keyboard sections ordered right to left, then other chassis and panel
 * lights.
 */
namespace Tobii.EyeX.Interaction.Modules.KeyboardLight.Api.Facade
{
    public enum KeyboardName
    {
        KeyboardRight,
        KeyboardMiddleRight,
        KeyboardMiddleLeft,
        KeyboardLeft,
        Alienhead,
        Logo,
        Touchpad,
        LeftTron,
        RightTron,
        LcdPanelLeft,
        LcdPanelRight,
        MacroKeys
    }
}
