/*
 * Holds a standard keyboard layout as plain float fields in millimeters: U and V positions of the
 * top rows, and left U positions of the system keys, keypad and three function-key groups.
 */
namespace Tobii.EyeX.Interaction.Modules.LedControl.Internal
{
    /// <summary>
    /// Standard Keyboard layout.
    /// </summary>
    public struct KeyboardLedLayoutTemplate
    {
        public float KeyboardTopRowVMillimeters;
        public float KeyboardTopRowPlusOneVMillimeters;
        public float KeyboardTopRowPlusOneUMillimeters;
        public float KeyboardSystemKeysLeftUMillimeters;
        public float KeypadLeftUMillimeters;
        public float FunctionKeyGroupF1ToF4LeftUMillimeters;
        public float FunctionKeyGroupF5ToF8LeftUMillimeters;
        public float FunctionKeyGroupF9ToF12LeftUMillimeters;
    }
}
