/*
 * Adapts the shared IQuavaRia interface onto the static QuavaRia client members TecClient,
 * Interaction, WindowsControl and TecMessageBox, so an instance of this class carries no state of
 * its own. Initialization and connection state are read from TecClient on every access rather than
 * cached. Message boxes are moved onto the WPF application dispatcher, and WPF routed handlers are
 * wrapped in the client's own delegate types before being attached.
 */
using System;
using System.Windows;

using Tobii.QuavaRia.Client.Utilities;
using Tobii.QuavaRia.Client.Interaction.Presentation;
using Tobii.QuavaRia.Client.Presentation;

namespace Tobii.Cx.Popup.QuavaRiaProxy
{
    /// <inheritdoc />
    public sealed class QuavaRia : Tobii.Cx.Popup.QuavaRia.Common.IQuavaRia
    {
        /// <inheritdoc />
        public bool Init(string applicationName)
        {
            // Skips re-initialization when already initialized, then returns whatever TecClient
            // reports after the call.
            if (!this.IsInitialized)
            {
                TecClient.Init(applicationName);
            }
            return IsInitialized;
        }

        /// <inheritdoc />
        public void Close()
        {
            TecClient.Close();
        }

        /// <inheritdoc />
        public bool IsConnected
        {
            get
            {
                return TecClient.IsConnectedToTracker;
            }
        }

        /// <inheritdoc />
        public bool IsInitialized
        {
            get
            {
                return TecClient.IsInitialized;
            }
        }

        /// <inheritdoc />
        public event EventHandler<EventArgs> ConnectionStateChanged
        {
            // Each accessor wraps value.Invoke in a new delegate; removal still matches because
            // delegates compare equal by target and method, so the same handler instance must be
            // passed to remove.
            add { TecClient.ConnectionStateChanged += value.Invoke; }
            remove { TecClient.ConnectionStateChanged -= value.Invoke; }
        }

        /// <inheritdoc />
        public void ShowMessageBoxInfo(string message, string buttonText)
        {
            // Off the UI thread, Invoke blocks until this same method re-runs on the dispatcher
            // thread, where CheckAccess is then true.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                TecMessageBox.ShowInfo(message);
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new Action(() => this.ShowMessageBoxInfo(message, buttonText)));
            }
        }

        public void AddActivateHandler(DependencyObject o, RoutedEventHandler handler)
        {
            Interaction.ActivateEventHandler del = new Interaction.ActivateEventHandler(handler.Invoke);
            Interaction.AddActivateHandler(o, del);
        }

        public void RemoveActivateHandler(DependencyObject o, RoutedEventHandler handler)
        {
            // A new wrapper equals the one added earlier only when the same handler instance is
            // given.
            Interaction.ActivateEventHandler del = new Interaction.ActivateEventHandler(handler.Invoke);
            Interaction.RemoveActivateHandler(o, del);
        }

        /// <inheritdoc />
        public bool IsEyeControlActivation(RoutedEventArgs e)
        {
            // Returns false for plain RoutedEventArgs and for activations from any source other
            // than eye tracking.
            return e is ActivateEventArgs && ((ActivateEventArgs)e).ActivationSource == Tobii.QuavaRia.Core.Interaction.ActivationSource.EyeTracking;
        }

        /// <inheritdoc />
        public bool IsWindowsControlEnabled
        {
	        get
	        {
                return WindowsControl.Enabled; 
	        }
	        set
	        {
                WindowsControl.Enabled = value;
	        }
        }

        /// <inheritdoc />
        public void SetIsInteractionRegion(DependencyObject element)
        {
            // Always sets the flag to true; nothing here clears it.
            Interaction.SetIsInteractionRegion(element, true);
        }

        /// <inheritdoc />
        public void SetIgnoreCommandBinding(DependencyObject element)
        {
            Interaction.SetIgnoreCommandBinding(element, true);
        }
    }
}
