namespace ZalreRia.EyeAssist.Menus.Extensions
{
    using System.Collections.Generic;
    using System.Linq;

    public static class MenuExtensions
    {
        /// <summary>
        /// Adds the way forward from <paramref name="first"/> to <paramref name="second"/> and back.
        /// </summary>
        public static void AddBidirectionalTransition(this MenuBase menu, string first, string second)
        {
            menu.AddTransition(first, second);
            menu.AddBackwardTransition(second, first);
        }

        /// <summary>
        /// Chains the pages in the given order, each to the next and back.
        /// </summary>
        public static void AddBidirectionalTransitions(this MenuBase menu, IEnumerable<string> menuItemNames)
        {
            var names = menuItemNames.ToList();
            for (var i = 1; i < names.Count; i++)
            {
                menu.AddBidirectionalTransition(names[i - 1], names[i]);
            }
        }

        /// <summary>
        /// Sets whether the page and the pages of its tabs offer the way back to the start page.
        /// </summary>
        public static void SetIsGoToStartEnabledForMenuItemAndTabs(this MenuBase menu, string menuItemName, bool isGoToStartEnabled)
        {
            var menuItem = menu.GetMenuItem(menuItemName);
            if (menuItem == null)
            {
                return;
            }

            menuItem.IsGoToStartEnabled = isGoToStartEnabled;
            foreach (var tab in (menuItem.Tabs ?? new Dictionary<string, string>()).Keys)
            {
                var tabMenuItem = menu.GetMenuItem(tab);
                if (tabMenuItem != null)
                {
                    tabMenuItem.IsGoToStartEnabled = isGoToStartEnabled;
                }
            }
        }
    }
}
