/*
 * Event data that pairs a key with the ModifierState that came with it. The generic key type lets
 * subscribers read a specific key type without casting.
 */
using System;
using Briteza.Keyboard.Core.Model.Entities.Layout.Keys;
using Briteza.Keyboard.Core.Model.Entities.Modifiers;

namespace Briteza.Keyboard.Core.Model.Business.KeyDispatcher
{
    public class KeyEventArgs<T> : EventArgs where T : IKey
    {
        public KeyEventArgs(T key, ModifierState modifiers)
        {
            Key = key;
            Modifiers = modifiers;
        }

        public T Key { get; }

        public ModifierState Modifiers { get; }
    }
}
