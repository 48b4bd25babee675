using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xunit;
using ZalreRia.SharedComponents.IO.Keyboard;
using ZalreRia.SharedComponents.Shortcuts;
using ZalreRia.SharedComponents.Shortcuts.Executers.File;
using ZalreRia.SharedComponents.Shortcuts.Executers.Key;
using ZalreRia.SharedComponents.Shortcuts.Executers.Predefined;
using ZalreRia.SharedComponents.Shortcuts.Key;
using ZalreRia.SharedComponents.Shortcuts.ProviderService;

namespace ZalreRia.SharedComponents.ShortcutsTests
{
    public class ShortcutsInteractionManagerTests
    {
        [Fact]
        public void KeyShortcutHoldsEachModifierUntilTheNextKeyAndReleasesTrailingModifiers()
        {
            var keyboard = new RecordingKeyboard();
            var manager = new ShortcutsInteractionManager(new PredefinedShortcutExecuter(keyboard), new FileShortcutExecuter(), new KeyShortcutExecuter(keyboard));

            var executed = manager.Execute(new KeyShortcut(new List<Key> { Key.LeftCtrl, Key.LeftShift, Key.Escape, Key.LeftAlt }));

            Assert.True(executed);
            Assert.Equal(
                new[] { "press LeftCtrl", "press LeftShift", "click Escape", "release LeftCtrl", "release LeftShift", "press LeftAlt", "release LeftAlt" },
                keyboard.Strokes);
        }

        [Fact]
        public void DisablingAShortcutReportsTheOldVersionWithTheShortcutsId()
        {
            var shortcut = new KeyShortcut(new List<Key> { Key.LeftCtrl, Key.C }) { IsEnabled = true };
            var provider = new ShortcutsProviderService();
            IEnumerable<IUpdated<IShortcut>> updated = null;
            provider.AddShortcut(shortcut);
            provider.Changed += (sender, e) => updated = e.Updated;
            try
            {
                Assert.True(provider.DisableShortcut(shortcut));

                var oldShortcut = updated.Single().OldShortcut;
                Assert.Equal(shortcut.Id, oldShortcut.Id);
                Assert.True(oldShortcut.IsEnabled);
            }
            finally
            {
                provider.RemoveShortcut(shortcut);
            }
        }

        [Fact]
        public void MovingAShortcutThatIsNotListedLeavesTheListUnchanged()
        {
            var provider = new ShortcutsProviderService();
            var count = provider.TotalAmountOfShortcuts;
            var moved = false;
            provider.Changed += (sender, e) => moved = true;

            provider.MoveShortcut(new KeyShortcut(new List<Key> { Key.A }), 0);

            Assert.Equal(count, provider.TotalAmountOfShortcuts);
            Assert.False(moved);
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
