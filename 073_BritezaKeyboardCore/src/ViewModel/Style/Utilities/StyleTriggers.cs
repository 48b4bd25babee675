/*
 * Trigger names whose string values equal the member names through nameof. They are in the string
 * form that SetTriggerState and IStyleSelector.Triggers take.
 */
namespace Briteza.Keyboard.Core.ViewModel.Style.Utilities
{
    public static class StyleTriggers
    {
        public const string MouseOver = nameof(MouseOver);

        public const string Pressed = nameof(Pressed);

        public const string Toggled = nameof(Toggled);

        public const string AccessFocused = nameof(AccessFocused);
    }
}
