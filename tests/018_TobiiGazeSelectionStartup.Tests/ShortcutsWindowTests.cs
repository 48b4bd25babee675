using System.Collections.Generic;
using System.Windows.Input;
using Tobii.GazeSelection.Taskbar.ViewModels;
using Xunit;
using ZalreRia.SharedComponents.IO.Keyboard;
using ZalreRia.SharedComponents.Shortcuts.Key;
using ZalreRia.SharedComponents.Shortcuts.ProviderService;

namespace Tobii.GazeSelection.Startup.Tests
{
    public class ShortcutsWindowTests
    {
        /// <summary>
        /// What the shortcuts window shows and does, with a recording keyboard in place of the
        /// system's: the shortcuts manager's shortcuts, and the chosen one run by its key runner.
        /// </summary>
        [Fact]
        public void The_shortcuts_window_lists_the_users_shortcuts_and_runs_the_chosen_one()
        {
            var copy = new KeyShortcut(new List<Key> { Key.LeftCtrl, Key.C }) { Title = "Copy" };
            var provider = new ShortcutsProviderService();
            provider.AddShortcut(copy);
            try
            {
                var keyboard = new RecordingKeyboard();
                var shortcuts = new ShortcutsViewModel(keyboard);

                Assert.Contains(copy, shortcuts.Shortcuts);
                Assert.True(shortcuts.Run(copy));
                Assert.Equal(new[] { "press LeftCtrl", "click C", "release LeftCtrl" }, keyboard.Strokes);
            }
            finally
            {
                provider.RemoveShortcut(copy);
            }
        }

        private sealed class RecordingKeyboard : IKeyboard
        {
            public List<string> Strokes { get; } = new List<string>();

            public void PressKey(Key key) => Strokes.Add("press " + key);

            public void ReleaseKey(Key key) => Strokes.Add("release " + key);

            public void ClickKey(Key key) => Strokes.Add("click " + key);
        }
    }
}
