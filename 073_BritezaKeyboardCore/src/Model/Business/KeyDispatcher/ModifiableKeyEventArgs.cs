/*
 * Extends KeyEventArgs with a second key of the same type, EffectiveKey, which is stored next to
 * the pressed Key and its ModifierState.
 */
using Briteza.Keyboard.Core.Model.Entities.Layout.Keys;
using Briteza.Keyboard.Core.Model.Entities.Modifiers;

namespace Briteza.Keyboard.Core.Model.Business.KeyDispatcher
{
    public class ModifiableKeyEventArgs<T> : KeyEventArgs<T> where T : IModifiableKey
    {
        public ModifiableKeyEventArgs(T key, T effectiveKey, ModifierState modifiers) : base(key, modifiers)
        {
            EffectiveKey = effectiveKey;
        }

        public T EffectiveKey { get; }
    }
}
