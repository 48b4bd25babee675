using System.Collections.Generic;
using Xunit;
using ZalreRia.EyeAssist.Menus;
using ZalreRia.EyeAssist.Menus.Extensions;
using ZalreRia.EyeAssist.Menus.MenuItems;
using ZalreRia.EyeAssist.Menus.Transitions;

namespace ZalreRia.EyeAssist.Tests
{
    public class MenuTests
    {
        private readonly List<string> _calls = new List<string>();

        /// <summary>
        /// The configuration guide's start: Welcome and Licensing both ways, then forward only to the
        /// eye tracker page, which a page can refuse to leave.
        /// </summary>
        [Fact]
        public void MenuMovesAlongTheAddedTransitionsAndTellsThePages()
        {
            var menu = new MenuBase();
            menu.AddMenuItem(new Page("Welcome", menu, _calls));
            menu.AddMenuItem(new Page("Licensing", menu, _calls));
            var eyeTracker = new Page("EyeTracker", menu, _calls);
            menu.AddMenuItem(eyeTracker);
            menu.AddBidirectionalTransition("Welcome", "Licensing");
            menu.AddTransition("Licensing", "EyeTracker");
            var shown = new List<string>();
            menu.MenuShown += (sender, e) => shown.Add(e.MenuItemName);

            menu.ShowMenu("Welcome");
            menu.Transition(TransitionDirection.Next);
            menu.Transition(TransitionDirection.Previous);
            menu.Transition(TransitionDirection.In);
            menu.Transition(TransitionDirection.Next);

            Assert.Equal(new[] { "Welcome" }, shown);
            Assert.Equal(new[]
            {
                "enter Welcome from ",
                "leave Welcome for Licensing", "enter Licensing from Welcome",
                "leave Licensing for Welcome", "enter Welcome from Licensing",
                "leave Welcome for Licensing", "enter Licensing from Welcome",
                "leave Licensing for EyeTracker", "enter EyeTracker from Licensing"
            }, _calls);

            _calls.Clear();
            menu.Transition(TransitionDirection.Previous);
            eyeTracker.KeepsMenu = true;
            menu.Transition("Welcome");
            menu.HideMenu();

            Assert.Empty(_calls);
            Assert.Equal("EyeTracker", menu.CurrentMenuItemName);
            Assert.True(menu.IsVisible);
        }

        private sealed class Page : MenuItem
        {
            private readonly List<string> _calls;

            public Page(string name, IMenuController menuController, List<string> calls)
                : base(name, menuController, null, null)
            {
                _calls = calls;
            }

            public bool KeepsMenu { get; set; }

            public override void OnEnter(string source, object data = null)
            {
                _calls.Add("enter " + Name + " from " + source);
            }

            public override void OnLeaving(string target, ref bool cancel)
            {
                cancel = KeepsMenu;
            }

            public override void OnLeave(string target)
            {
                _calls.Add("leave " + Name + " for " + target);
            }

            public override void OnHidingMenu(ref bool cancel, object data = null)
            {
                cancel = KeepsMenu;
            }
        }
    }
}
