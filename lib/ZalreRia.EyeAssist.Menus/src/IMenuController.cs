namespace ZalreRia.EyeAssist.Menus
{
    using System;
    using Transitions;

    /// <summary>
    /// What a page can do with the menu it is in: move to another page, and show, hide or close the menu.
    /// A hidden menu can be shown again; a closed one is done with.
    /// </summary>
    public interface IMenuController
    {
        event EventHandler<TransitionEventArgs> Transitioned;

        event EventHandler<MenuVisibilityEventArgs> MenuShown;

        event EventHandler<MenuVisibilityEventArgs> MenuHidden;

        event EventHandler<MenuVisibilityEventArgs> MenuClosed;

        bool IsVisible { get; }

        string CurrentMenuItemName { get; }

        /// <summary>
        /// The page the menu was last shown at.
        /// </summary>
        string StartingMenuItemName { get; }

        /// <summary>
        /// Whether the page lets the menu be closed by gaze.
        /// </summary>
        bool CanCloseWithGaze { get; set; }

        void Transition(TransitionDirection direction, object data = null);

        void Transition(string target, object data = null);

        void ShowMenu(string menuItemName, object data = null);

        /// <summary>
        /// Runs <paramref name="beforeShow"/> now and shows the menu <paramref name="delayMilliseconds"/>
        /// later.
        /// </summary>
        void ShowMenu(Action beforeShow, int delayMilliseconds, string menuItemName);

        void HideMenu(object data = null);

        void CloseMenu(object data = null);
    }
}
