/*
 * Code-behind for the licensing window: the window can be dragged with the left mouse button, each
 * text change is pushed to its binding, and the visible license box gets focus on load. A license
 * box is also focused before the on-screen keyboard opens.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Tobii.Licensing.Utilities.Keyboard;

namespace Tobii.Licensing.UI
{
    public partial class LicensingWindow : Window
    {
        public LicensingWindow()
        {
            InitializeComponent();
            MouseDown += Window_MouseDown;

            Loaded += OnLoaded;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }

        /// <summary>
        /// Writes the binding source on every text change instead of waiting for the binding's own
        /// update trigger.
        /// </summary>
        private void TextBoxOnTextChanged(object sender, TextChangedEventArgs e)
        {
            ((TextBox)sender).GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
        }

        private void OnOnlineActivationOpenKeyboardClick(object sender, RoutedEventArgs e)
        {
            // Focus comes first, so the on-screen keyboard types into this box.
            OnlineActivationLicenseBox.Focus();
            WindowsOnScreenKeyboard.Open();
        }

        private void OnOfflineActivationOpenKeyboardClick(object sender, RoutedEventArgs e)
        {
            OfflineActivationLicenseBox.Focus();
            WindowsOnScreenKeyboard.Open();
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            if (OnlineActivationLicenseBox.IsVisible)
            {
                OnlineActivationLicenseBox.Focus();
            }
            else if (OfflineActivationLicenseBox.IsVisible)
            {
                OfflineActivationLicenseBox.Focus();
            }
        }
    }
}
