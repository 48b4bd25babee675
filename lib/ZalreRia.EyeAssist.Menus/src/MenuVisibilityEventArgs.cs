namespace ZalreRia.EyeAssist.Menus
{
    using System;

    /// <summary>
    /// The menu was shown, hidden or closed, at page <see cref="MenuItemName"/>.
    /// </summary>
    public class MenuVisibilityEventArgs : EventArgs
    {
        public MenuVisibilityEventArgs(string menuItemName, object data)
        {
            MenuItemName = menuItemName;
            Data = data;
        }

        public string MenuItemName { get; private set; }

        public object Data { get; private set; }
    }
}
