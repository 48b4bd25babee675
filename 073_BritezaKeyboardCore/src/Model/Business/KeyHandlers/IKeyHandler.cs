/*
 * Contract for handlers that react to key down, key up and activation for one key type. IsEnabled
 * can be set, and the contravariant T lets an IKey handler serve any narrower key type.
 */
using System;
using Briteza.Keyboard.Core.Model.Entities.Layout.Keys;

namespace Briteza.Keyboard.Core.Model.Business.KeyHandlers
{
    internal interface IKeyHandler<in T> : IDisposable where T : IKey
    {
        bool IsEnabled { get; set; }

        void OnKeyDown(T key);

        void OnKeyUp(T key);

        void OnKeyActivated(T key);
    }
}
