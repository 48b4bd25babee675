/*
 * Groups the additions, removals, updates and moves of one change notification.
 * ShortcutsProviderService fills exactly one of the four sequences per event and passes null for
 * the rest, so handlers must null-check each one before enumerating it.
 */
using System;
using System.Collections.Generic;

namespace ZalreRia.SharedComponents.Shortcuts.ProviderService
{
    public class ShortcutsChangedEventArgs<T> : EventArgs where T : IShortcut
    {
        public ShortcutsChangedEventArgs(IEnumerable<IShortcut> added, IEnumerable<IShortcut> removed, IEnumerable<IUpdated<IShortcut>> updated, IEnumerable<IMoved<IShortcut>> moved)
        {
            Added = added;
            Removed = removed;
            Updated = updated;
            Moved = moved;
        }

        public IEnumerable<IShortcut> Added { get; private set; }

        public IEnumerable<IShortcut> Removed { get; private set; }

        public IEnumerable<IUpdated<IShortcut>> Updated { get; private set; }

        public IEnumerable<IMoved<IShortcut>> Moved { get; private set; }
    }
}
