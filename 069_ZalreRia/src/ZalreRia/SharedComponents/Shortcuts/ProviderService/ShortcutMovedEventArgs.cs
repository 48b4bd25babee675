/*
 * Describes one shortcut moving within an ordered list, giving its index before the move and the
 * index where it ended up.
 */
using System;

namespace ZalreRia.SharedComponents.Shortcuts.ProviderService
{
    public class ShortcutMovedEventArgs : EventArgs, IMoved<IShortcut>
    {
        public ShortcutMovedEventArgs(IShortcut shortcut, int oldIndex, int newIndex)
        {
            Shortcut = shortcut;
            OldIndex = oldIndex;
            NewIndex = newIndex;
        }

        public IShortcut Shortcut { get; private set; }

        public int OldIndex { get; private set; }

        public int NewIndex { get; private set; }
    }
}
