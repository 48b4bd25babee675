/*
 * Builds an invisible 1 by 1 borderless, transparent window that stays out of the taskbar, takes
 * no activation or hit tests, and logs an info message when it closes.
 */
using System;
using System.Windows;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.EyeX.Interaction.Core.Views
{
    public class MainApplicationWindow : Window
    {
        public MainApplicationWindow()
        {
            Title = "Main Application Window";
            Width = 1;
            Height = 1;

            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            ShowInTaskbar = false;
            ShowActivated = false;
            Background = null;
            IsHitTestVisible = false;
        }

        protected override void OnClosed(EventArgs e)
        {
            this.LogInfo("Main application window was closed");
            base.OnClosed(e);
        }
    }
}
