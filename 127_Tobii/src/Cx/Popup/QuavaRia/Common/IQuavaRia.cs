/*
 * Declares what any implementation must supply: initialization by application name that reports
 * success, a close call, connection and initialization flags with a change event, an informational
 * message box, and hooks that attach activation handlers to WPF DependencyObjects or mark them.
 */
using System;
using System.Windows;

namespace Tobii.Cx.Popup.QuavaRia.Common
{
    public interface IQuavaRia
    {
        bool Init(string applicationName);
        void Close();

        bool IsConnected { get; }
        bool IsInitialized { get; }

        event EventHandler<EventArgs> ConnectionStateChanged;

        void ShowMessageBoxInfo(string message, string buttonText);

        void AddActivateHandler(DependencyObject o, RoutedEventHandler handler);
        void RemoveActivateHandler(DependencyObject o, RoutedEventHandler handler);

        bool IsEyeControlActivation(RoutedEventArgs e);

        bool IsWindowsControlEnabled { get; set; }

        void SetIsInteractionRegion(DependencyObject element);
        void SetIgnoreCommandBinding(DependencyObject element);
    }
}
