/*
 * Adapts the IQuavaRia interface to the static client library. Each member forwards to TecClient,
 * EyeTracker, WindowsControl or WindowBoundInteraction, and converts delegates where the library
 * uses its own event argument types. The class holds no state, so every instance reports the same
 * library-wide initialization and connection status.
 */
using System;
using System.Windows;
using Tobii.Cx.Popup.QuavaRia.Common;

namespace Tobii.Cx.Popup.QuavaRia2Proxy
{
    public sealed class QuavaRia : IQuavaRia
    {        
        public bool Init(string applicationName)
        {
            // A repeated call skips the library's Init and returns true, while a failed
            // initialization returns false.
            if (!IsInitialized)
                global::Tobii.QuavaRia.Client.TecClient.Init(applicationName);

            return IsInitialized;
        }

        public void Close()
        {
            global::Tobii.QuavaRia.Client.TecClient.Close();
        }

        public bool IsConnected { get { return global::Tobii.QuavaRia.Client.EyeTracker.IsConnected; } }

        public bool IsInitialized { get { return global::Tobii.QuavaRia.Client.TecClient.IsInitialized; } }

        public event EventHandler<EventArgs> ConnectionStateChanged
        {
            add
            {
                // The wrapper is bound to value.Invoke. Delegate equality compares target and
                // method, so the remove accessor builds an equal delegate that detaches this one.
                global::Tobii.QuavaRia.Client.EyeTracker.ConnectionStateChanged += new EventHandler<global::Tobii.QuavaRia.Client.ConnectionStateChangedEventArgs>(value.Invoke);
            }
            remove
            {
                global::Tobii.QuavaRia.Client.EyeTracker.ConnectionStateChanged -= new EventHandler<global::Tobii.QuavaRia.Client.ConnectionStateChangedEventArgs>(value.Invoke);
            }
        }

        public void ShowMessageBoxInfo(string message, string buttonText)
        {
            // Needs a running WPF Application. Off the UI thread, the call re-enters itself
            // through Dispatcher.Invoke, which blocks until the UI thread has finished running it.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                TecMessageBox.ShowInfo(message, buttonText);
            }
            else
            {
                var action = (Action)(() => ShowMessageBoxInfo(message, buttonText));
                Application.Current.Dispatcher.Invoke(action);
            }
        }

        public void AddActivateHandler(DependencyObject o, RoutedEventHandler handler)
        {
            // RoutedEventHandler.Invoke accepts the derived RoutedActivateEventArgs, and the same
            // conversion in RemoveActivateHandler yields an equal delegate.
            var handler2 = new EventHandler<global::Tobii.QuavaRia.Client.Interaction.Wpf.RoutedActivateEventArgs>(handler.Invoke);
            global::Tobii.QuavaRia.Client.Interaction.Wpf.WindowBoundInteraction.AddActivateHandler(o, handler2);
        }

        public void RemoveActivateHandler(DependencyObject o, RoutedEventHandler handler)
        {
            var handler2 = new EventHandler<global::Tobii.QuavaRia.Client.Interaction.Wpf.RoutedActivateEventArgs>(handler.Invoke);
            global::Tobii.QuavaRia.Client.Interaction.Wpf.WindowBoundInteraction.RemoveActivateHandler(o, handler2);
        }

        public bool IsEyeControlActivation(RoutedEventArgs e)
        {
            // Returns false for null or any other argument type, and true only for an eye control
            // activation.
            return (e is global::Tobii.QuavaRia.Client.Interaction.Wpf.RoutedActivateEventArgs && ((global::Tobii.QuavaRia.Client.Interaction.Wpf.RoutedActivateEventArgs)e).ActivationSource == global::Tobii.QuavaRia.Client.Interaction.ActivationSource.EyeControl);
        }

        public bool IsWindowsControlEnabled
        {
            get
            {
                return global::Tobii.QuavaRia.Client.WindowsControl.IsEnabled;
            }
            set
            {
                global::Tobii.QuavaRia.Client.WindowsControl.IsEnabled = value;
            }
        }

        public void SetIsInteractionRegion(DependencyObject element)
        {
            // Always sets true; neither this method nor SetIgnoreCommandBinding can clear its
            // flag.
            global::Tobii.QuavaRia.Client.Interaction.Wpf.WindowBoundInteraction.SetIsInteractionRegion(element, true);
        }

        public void SetIgnoreCommandBinding(DependencyObject element)
        {
            global::Tobii.QuavaRia.Client.Interaction.Wpf.WindowBoundInteraction.SetIgnoreCommandBinding(element, true);
        }
    }
}
