/*
 * Declares the three key event kinds and the dispatcher contract. Callers pass a key and a
 * KeyEvent to Send, and subscribers receive the key through the matching event.
 */
using System;
using Briteza.Keyboard.Core.Model.Entities.Layout.Keys;
using Briteza.Keyboard.Core.Utilities.EventArgs;

namespace Briteza.Keyboard.Core.Model.Business.KeyDispatcher
{
    internal enum KeyEvent
    {
        Activated,
        Down,
        Up
    }

    internal interface IKeyEventDispatcher
    {
        event EventHandler<ValueEventArgs<IKey>> KeyDown;

        event EventHandler<ValueEventArgs<IKey>> KeyUp;

        event EventHandler<ValueEventArgs<IKey>> KeyActivated;

        void Send(IKey key, KeyEvent keyEvent);
    }
}
