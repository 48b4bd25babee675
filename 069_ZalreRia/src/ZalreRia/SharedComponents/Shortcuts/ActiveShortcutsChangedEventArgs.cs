/*
 * Pairs the shortcuts that are currently active with the application information they apply to.
 * Both are set once in the constructor for event handlers to read.
 */
using System;
using System.Collections.Generic;

using ZalreRia.SharedComponents.Shortcuts.Utilities.File;

namespace ZalreRia.SharedComponents.Shortcuts
{
    public class ActiveShortcutsChangedEventArgs : EventArgs
    {
        public ActiveShortcutsChangedEventArgs(IEnumerable<IShortcut> activeShortcuts, IFileInformation activeApplication)
        {
            ActiveShortcuts = activeShortcuts;
            ActiveApplication = activeApplication;
        }

        public IEnumerable<IShortcut> ActiveShortcuts { get; private set; }

        public IFileInformation ActiveApplication { get; private set; }
    }
}
