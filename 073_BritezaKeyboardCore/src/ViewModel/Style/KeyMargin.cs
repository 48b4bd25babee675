using System;

namespace Briteza.Keyboard.Core.ViewModel.Style
{
    /// <summary>
    /// The sides of a key that keep the key spacing; a key without a side joins its neighbour there.
    /// </summary>
    [Flags]
    public enum KeyMargin
    {
        None = 0,
        Left = 1,
        Top = 1 << 1,
        Right = 1 << 2,
        Bottom = 1 << 3,
        All = Left | Top | Right | Bottom
    }
}
