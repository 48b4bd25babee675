/*
 * Lets code written against IQuavaRia run with no connection; the message box is the only member
 * with an effect, and it is always shown on the application dispatcher's thread.
 */
using System;
using System.Windows;

namespace Tobii.Cx.Popup.QuavaRia.Common
{
    /// <summary>
    /// Implementation of IQuavaRia for when no tracker is present: it never connects, reports every
    /// query as false and ignores handler and region calls.
    /// </summary>
    public sealed class QuavaRiaDummy : IQuavaRia
    {
        public bool Init(string applicationName)
        {
            return false;
        }

        public void Close()
        {
        }

        public bool IsConnected
        {
            get { return false; }
        }

        public bool IsInitialized
        {
            get { return false; }
        }

        /// <summary>
        /// Declared only to satisfy the interface; nothing in this class raises it, so its
        /// subscribers are never called.
        /// </summary>
        public event EventHandler<EventArgs> ConnectionStateChanged;

        public void ShowMessageBoxInfo(string message, string buttonText)
        {
            // MessageBox must be shown from the dispatcher thread; from any other thread the
            // method re-enters itself through Dispatcher.Invoke, which blocks the caller until the
            // box is closed.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                // buttonText is not passed on, so the box shows its default OK button.
                MessageBox.Show(message);
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new Action(() => this.ShowMessageBoxInfo(message, buttonText)), new object[0]);
            }
        }

        public void AddActivateHandler(DependencyObject o, RoutedEventHandler handler)
        {
            return;
        }

        public void RemoveActivateHandler(DependencyObject o, RoutedEventHandler handler)
        {
            return;
        }

        public bool IsEyeControlActivation(RoutedEventArgs e)
        {
            return false;
        }

        public bool IsWindowsControlEnabled
        {
            get { return false; }
            // Assignments are discarded, so reading after setting true still gives false.
            set {  }
        }

        public void SetIsInteractionRegion(DependencyObject element)
        {
        }

        public void SetIgnoreCommandBinding(DependencyObject element)
        {
        }
    }
}
