/*
 * Sends a shortcut to the executer that matches its concrete type and exposes the current shortcut
 * list. It creates its own ShortcutsProviderService, whose list is static, so it sees the same
 * shortcuts as every other instance of that service. The service and each executer can be replaced
 * afterwards through their setters.
 */
using System.Collections.Generic;

using ZalreRia.SharedComponents.Shortcuts.Executers.File;
using ZalreRia.SharedComponents.Shortcuts.Executers.Key;
using ZalreRia.SharedComponents.Shortcuts.Executers.Predefined;
using ZalreRia.SharedComponents.Shortcuts.File;
using ZalreRia.SharedComponents.Shortcuts.Key;
using ZalreRia.SharedComponents.Shortcuts.Predefined;
using ZalreRia.SharedComponents.Shortcuts.ProviderService;

namespace ZalreRia.SharedComponents.Shortcuts
{
    public class ShortcutsInteractionManager
    {
        public ShortcutsInteractionManager(IPredefinedShortcutExecuter predefinedShortcutExecuter, IFileShortcutExecuter fileShortcutExecuter, IKeyShortcutExecuter keyShortcutExecuter)
        {
            ShortcutsProviderService = new ShortcutsProviderService();
            PredefinedShortcutExecuter = predefinedShortcutExecuter;
            FileShortcutExecuter = fileShortcutExecuter;
            KeyShortcutExecuter = keyShortcutExecuter;
        }

        public IEnumerable<IShortcut> Shortcuts
        {
            get
            {
                // A service set to null yields null rather than an empty sequence.
                if (ShortcutsProviderService == null)
                {
                    return null;
                }

                return ShortcutsProviderService.GetAllShortcuts();
            }
        }

        public IShortcutsProviderService ShortcutsProviderService { get; set; }

        public IKeyShortcutExecuter KeyShortcutExecuter { get; set; }

        public IFileShortcutExecuter FileShortcutExecuter { get; set; }

        public IPredefinedShortcutExecuter PredefinedShortcutExecuter { get; set; }
 
        public bool Execute(IShortcut shortcut)
        {
            if (shortcut == null)
            {
                return false;
            }

            // Types are tried in the order key, file, predefined. A type match whose executer is
            // null doesn't stop the search: the remaining casts are still tried, and the method
            // returns false if none of them dispatches.
            var keyShortcut = shortcut as KeyShortcut;
            if (keyShortcut != null && KeyShortcutExecuter != null)
            {
                return KeyShortcutExecuter.Execute(keyShortcut);
            }

            var fileShortcut = shortcut as FileShortcut;
            if (fileShortcut != null && FileShortcutExecuter != null)
            {
                return FileShortcutExecuter.Execute(fileShortcut);
            }

            var predefinedShortcut = shortcut as PredefinedShortcut;
            if (predefinedShortcut != null && PredefinedShortcutExecuter != null)
            {
                return PredefinedShortcutExecuter.Execute(predefinedShortcut);
            }

            // Unknown shortcut types, and known ones without an executer, return false.
            return false;
        }
    }
}
