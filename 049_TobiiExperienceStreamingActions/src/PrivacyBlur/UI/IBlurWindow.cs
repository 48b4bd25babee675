/*
 * Blur window contract covering geometry, the native handle, activation and closing, running an
 * action through UIAction or UIActionAsync, and a check on whether the window should be hidden.
 */
using System;
using System.Windows;

namespace Tobii.Experience.Streaming.Actions.PrivacyBlur.UI
{
    interface IBlurWindow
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
        bool ShouldHideWindow();
    }
}
