/*
 * Keeps the ordered shortcut list in a static field, so every instance of the service reads and
 * writes the same shortcuts. It reports adds, removes, replacements, moves and enable or disable
 * changes through Changed, and always after the list has changed. Membership is decided by list
 * equality, which for FileShortcut and KeyShortcut compares the Id and the payload. Readers
 * receive copies of the list, never the list itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ZalreRia.SharedComponents.Shortcuts.Utilities.Extensions;

namespace ZalreRia.SharedComponents.Shortcuts.ProviderService
{
    public class ShortcutsProviderService : IShortcutsProviderService
    {
        private readonly static List<IShortcut> Shortcuts = new List<IShortcut>();

        public event EventHandler<ShortcutsChangedEventArgs<IShortcut>> Changed;

        public int TotalAmountOfShortcuts
        {
            get { return Shortcuts.Count; }
        }

        public int AmountOfActiveShortcuts
        {
            get { return Shortcuts.Count(shortcut => shortcut.IsEnabled); }
        }

        public int AmountOfInactiveShortcuts
        {
            get { return Shortcuts.Count(shortcut => !shortcut.IsEnabled); }
        }

        public IShortcut LookupShortcut(Guid id)
        {
            return Shortcuts.FirstOrDefault(shortcut => shortcut.Id.Equals(id));
        }

        public IEnumerable<IShortcut> GetAllShortcuts()
        {
            // Returns a copy, so callers can't add entries to or remove them from the stored list.
            return Shortcuts.ToList();
        }

        public IEnumerable<IShortcut> GetAllShortcuts(Func<IShortcut, bool> criteria)
        {
            // Copies the list first and filters lazily, so criteria runs over the snapshot each
            // time the result is enumerated, not during this call.
            return Shortcuts.ToList().Where(criteria);
        }

        public bool AddShortcut(IShortcut shortcut)
        {
            if (shortcut == null)
            {
                return false;
            }

            if (Shortcuts.Contains(shortcut))
            {
                return false;
            }

            Shortcuts.Add(shortcut);

            Changed.Raise(this, new ShortcutsChangedEventArgs<IShortcut>(added: new [] { shortcut }, removed: null, updated: null, moved: null));
            return true;
        }

        public bool RemoveShortcut(IShortcut shortcut)
        {
            if (shortcut == null)
            {
                return false;
            }

            // An absent shortcut returns true and raises nothing.
            if (!Shortcuts.Contains(shortcut))
            {
                return true;
            }

            var removed = Shortcuts.Remove(shortcut);
            if (removed)
            {
                Changed.Raise(this, new ShortcutsChangedEventArgs<IShortcut>(added: null, removed: new [] { shortcut }, updated: null, moved: null));
            }

            return removed;
        }

        public void UpdateShortcut(IShortcut shortcut)
        {
            if (shortcut == null)
            {
                return;
            }

            // An unknown shortcut is added instead, which raises an Added event rather than an
            // Updated one.
            if (!Shortcuts.Contains(shortcut))
            {
                AddShortcut(shortcut);
                return;
            }

            var index = Shortcuts.IndexOf(shortcut);
            // The stored entry is cloned before it is replaced, so the event carries its previous
            // state. Clone returns null when copying fails, and OldShortcut is then null.
            var updatedOldShortcut = (IShortcut)Shortcuts[index].Clone();

            Shortcuts[index] = shortcut;
            Changed.Raise(this, new ShortcutsChangedEventArgs<IShortcut>(added: null, removed: null, updated: new [] { new ShortcutUpdatedEventArgs(updatedOldShortcut, shortcut) }, moved: null));
        }

        public void MoveShortcut(IShortcut shortcut, int newIndex)
        {
            if (shortcut == null)
            {
                return;
            }

            var oldIndex = Shortcuts.IndexOf(shortcut);
            if (oldIndex < 0)
            {
                return;
            }

            Shortcuts.Remove(shortcut);

            // If the shortcut is moved _down_ the listing, we have to compensate 
            // for that the list was one shorter while we looked up the new index.
            if (newIndex > oldIndex && newIndex < Shortcuts.Count)
            {
                // Example: moving A in A,B,C,D from index 0 to 2 leaves B,C,D, so 2 drops to 1 and
                // the list becomes B,A,C,D.
                newIndex--;
            }

            // An index at or past the end appends the shortcut, and Math.Max clamps a negative
            // index to 0, so any int is accepted.
            if (newIndex >= Shortcuts.Count)
            {
                Shortcuts.Add(shortcut);
            }
            else
            {
                Shortcuts.Insert(Math.Max(0, newIndex), shortcut);
            }

            // The reported new index is read back from the list, so it reflects the clamping and
            // compensation rather than the requested value.
            Changed.Raise(this, new ShortcutsChangedEventArgs<IShortcut>(added: null, removed: null, updated: null, moved: new [] { new ShortcutMovedEventArgs(shortcut, oldIndex, Shortcuts.IndexOf(shortcut)) }));
        }

        public bool EnableShortcut(IShortcut shortcut)
        {
            if (shortcut == null)
            {
                return false;
            }

            if (!Shortcuts.Contains(shortcut))
            {
                return false;
            }

            return SetActive(shortcut, true);
        }

        public bool DisableShortcut(IShortcut shortcut)
        {
            if (shortcut == null)
            {
                return false;
            }

            if (!Shortcuts.Contains(shortcut))
            {
                return false;
            }

            return SetActive(shortcut, false);
        }

        /// <summary>
        /// Changes the stored list entry equal to the argument, which need not be the argument
        /// itself. Callers have already checked membership, so index is valid.
        /// </summary>
        private bool SetActive(IShortcut shortcut, bool active)
        {
            var index = Shortcuts.IndexOf(shortcut);
            var currentShortcut = Shortcuts[index];
            if (currentShortcut == null)
            {
                return false;
            }
 
            // Cloning before setting IsEnabled lets the Updated event hold the prior state next to
            // the changed instance. The event is raised even when the flag already had this value.
            var prevShortcut = (IShortcut)Shortcuts[index].Clone();
            currentShortcut.IsEnabled = active;

            Changed.Raise(this, new ShortcutsChangedEventArgs<IShortcut>(added: null, removed: null, updated: new [] { new ShortcutUpdatedEventArgs(prevShortcut, currentShortcut) }, moved: null));
            return true;
        }
    }
}
