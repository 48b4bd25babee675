/*
 * Shows WPF message boxes for the dialog service. Each call is moved onto the application's
 * dispatcher thread, and the box is owned by the main window when one exists. ShowOptionDialog
 * offers OK and Cancel; the other three methods differ only in their icon.
 */
using System.Windows;
using MessageBox = System.Windows.MessageBox;

namespace ZalreRia.EyeAssist.Bootstrapper.Services
{
    public class DialogService : IDialogService
    {
        public void ShowMessage(string title, string message)
        {
            InvokeMessageBox(message, title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        public void ShowWarningMessage(string title, string message)
        {
            InvokeMessageBox(message, title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        public void ShowErrorMessage(string title, string message)
        {
            InvokeMessageBox(message, title, MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        public bool ShowOptionDialog(string title, string message)
        {
            // Only the OK button counts as yes; Cancel or closing the box returns false.
            return InvokeMessageBox(message, title, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK;
        }

        private static MessageBoxResult CreateMessageBox(string message, string title, MessageBoxButton button, MessageBoxImage image)
        {
            // Without a main window, for example during the device check in the constructor, the
            // box is shown without an owner.
            if (Application.Current.MainWindow == null)
            {
                return MessageBox.Show(message, title, button, image);
            }
            else
            {
                return MessageBox.Show(Application.Current.MainWindow, message, title, button, image);
            }
        }

        private static MessageBoxResult InvokeMessageBox(string message, string title, MessageBoxButton button, MessageBoxImage image)
        {
            // On the UI thread the box is shown directly. From another thread, Invoke blocks the
            // caller until the user answers, and the result is copied out through the closure.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                return CreateMessageBox(message, title, button, image);
            }

            MessageBoxResult result = MessageBoxResult.None;
            Application.Current.Dispatcher.Invoke(() => { result = CreateMessageBox(message, title, button, image); });
            return result;
        }
    }
}
