using System;
using Briteza.Keyboard.Core.Model.Entities.Layout.Keys;

namespace Briteza.Keyboard.Core.Model.Business.KeyHandlers.Toggle
{
    /// <summary>
    /// A toggle key and the state it was switched to.
    /// </summary>
    public class ToggleKeyStateChangedEventArgs : EventArgs
    {
        public ToggleKeyStateChangedEventArgs(IToggleKey key, bool isOn)
        {
            Key = key;
            IsOn = isOn;
        }

        public IToggleKey Key { get; }

        public bool IsOn { get; }
    }
}
