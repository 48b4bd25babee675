using System;

namespace Tobii.EyeX.Interaction.Modules.Presence.Peeker.UI
{
    /// <summary>
    /// The window that BlurWindowController places over a screen and blurs; UIAction runs an action on the
    /// window's thread and waits, UIActionAsync does not wait.
    /// </summary>
    public interface IBlurWindow
    {
        double Left { get; set; }
        double Top { get; set; }
        double Width { get; set; }
        double Height { get; set; }
        IntPtr Handle { get; }
        void UIAction(Action action);
        void UIActionAsync(Action action);
        bool Activate();
        void Close();
        void OnMoveToWindow();
        bool ShouldHideWindow();
    }
}
