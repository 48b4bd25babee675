/*
 * Pairs a shortcut's state before a change with the instance after it, so handlers can compare the
 * two.
 */
using System;

namespace ZalreRia.SharedComponents.Shortcuts.ProviderService
{
    public class ShortcutUpdatedEventArgs : EventArgs, IUpdated<IShortcut>
    {
        public ShortcutUpdatedEventArgs(IShortcut oldShortcut, IShortcut newShortcut)
        {
            OldShortcut = oldShortcut;
            NewShortcut = newShortcut;
        }

        public IShortcut OldShortcut { get; private set; }

        public IShortcut NewShortcut { get; private set; }
    }
}
