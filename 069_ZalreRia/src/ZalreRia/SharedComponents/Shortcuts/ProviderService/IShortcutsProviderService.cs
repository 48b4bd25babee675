using System;
using System.Collections.Generic;

namespace ZalreRia.SharedComponents.Shortcuts.ProviderService
{
    /// <summary>
    /// The list of the user's shortcuts: adding, removing, updating, moving and enabling them, with
    /// a Changed event for each change.
    /// </summary>
    public interface IShortcutsProviderService
    {
        event EventHandler<ShortcutsChangedEventArgs<IShortcut>> Changed;

        int TotalAmountOfShortcuts { get; }

        int AmountOfActiveShortcuts { get; }

        int AmountOfInactiveShortcuts { get; }

        IShortcut LookupShortcut(Guid id);

        IEnumerable<IShortcut> GetAllShortcuts();

        IEnumerable<IShortcut> GetAllShortcuts(Func<IShortcut, bool> criteria);

        bool AddShortcut(IShortcut shortcut);

        bool RemoveShortcut(IShortcut shortcut);

        void UpdateShortcut(IShortcut shortcut);

        void MoveShortcut(IShortcut shortcut, int newIndex);

        bool EnableShortcut(IShortcut shortcut);

        bool DisableShortcut(IShortcut shortcut);
    }
}
