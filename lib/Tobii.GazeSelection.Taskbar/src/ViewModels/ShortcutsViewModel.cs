namespace Tobii.GazeSelection.Taskbar.ViewModels
{
    using System.Collections.Generic;
    using ZalreRia.SharedComponents.IO.Keyboard;
    using ZalreRia.SharedComponents.Shortcuts;
    using ZalreRia.SharedComponents.Shortcuts.Executers.File;
    using ZalreRia.SharedComponents.Shortcuts.Executers.Key;
    using ZalreRia.SharedComponents.Shortcuts.Executers.Predefined;

    /// <summary>
    /// What the shortcuts window lists and runs: the shortcuts of the shortcuts manager, each run by
    /// the manager's runner for its kind (keys, file, predefined action).
    /// </summary>
    public class ShortcutsViewModel
    {
        private readonly ShortcutsInteractionManager _manager;

        public ShortcutsViewModel(IKeyboard keyboard)
        {
            _manager = new ShortcutsInteractionManager(new PredefinedShortcutExecuter(keyboard), new FileShortcutExecuter(), new KeyShortcutExecuter(keyboard));
        }

        public IEnumerable<IShortcut> Shortcuts
        {
            get { return _manager.Shortcuts; }
        }

        public bool Run(IShortcut shortcut)
        {
            return _manager.Execute(shortcut);
        }
    }
}
