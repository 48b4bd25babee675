/*
 * Handler for toggle keys that keeps an on/off flag for each key in State. State is seeded through
 * Initialize, can be set directly with Toggle, and reports changes through StateChanged.
 */
using System;
using System.Collections.Generic;
using Briteza.Keyboard.Core.Model.Entities.Layout.Keys;

namespace Briteza.Keyboard.Core.Model.Business.KeyHandlers.Toggle
{
    internal interface IToggleKeyHandler : IKeyHandler<IToggleKey>, IDisposable
    {
        event EventHandler<ToggleKeyStateChangedEventArgs> StateChanged;

        IDictionary<IToggleKey, bool> State { get; }

        void Initialize(IEnumerable<IToggleKey> toggleKeys);

        void Toggle(IToggleKey toggleKey, bool on);
    }
}
