namespace Briteza.Keyboard.Core.Model.Entities.Modifiers
{
    /// <summary>
    /// The modifier keys held at one moment, combined into one flags value.
    /// </summary>
    public struct ModifierState
    {
        public ModifierState(Layout.Keys.Modifiers modifiers)
        {
            Modifiers = modifiers;
        }

        public Layout.Keys.Modifiers Modifiers { get; }
    }
}
