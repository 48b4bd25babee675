/*
 * Command key handler that also exposes the current ModifierState and raises ModifierStateChanged
 * with the new state. Callers can release every modifier at once or only a chosen Modifiers flag
 * set.
 */
using System;
using Briteza.Keyboard.Core.Model.Entities.Layout.Keys;
using Briteza.Keyboard.Core.Model.Entities.Layout.Keys.Command;
using Briteza.Keyboard.Core.Model.Entities.Modifiers;
using Briteza.Keyboard.Core.Utilities.EventArgs;

namespace Briteza.Keyboard.Core.Model.Business.KeyHandlers.Modifier
{
    internal interface IModifierKeyHandler : IKeyHandler<ICommandKey>, IDisposable
    {
        event EventHandler<ValueEventArgs<ModifierState>> ModifierStateChanged;

        ModifierState CurrentModifierState { get; }

        void ReleaseAllModifiers();

        void ReleaseModifiers(Modifiers modifiers);
    }
}
