/*
 * Shows a window of type T as a dialog over given screen bounds with a view model and a cancel
 * callback. The presenter type defaults to full screen.
 */
using System;
using System.Windows;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Configuration.Common.Presentation
{
    public interface IWindowPresenter
    {
        void ShowWindowDialog<T>(Rectangle screenBounds, object viewModel, Action cancelCallback, WindowPresenterType type = WindowPresenterType.FullScreen) where T : Window, new();
    }

    public enum WindowPresenterType
    {
        FullScreen,
        BottomStrip,
        BorderlessActive
    }
}
