using System.Windows;

namespace Tobii.Configuration.Common.Presentation.Controls
{
    /// <summary>
    /// Shows the message box a view model asked for, over the window holding the owner element,
    /// and hands the chosen button to the request's callback.
    /// </summary>
    public static class MessageBoxPresenter
    {
        public static void ShowMessageBox(DependencyObject owner, MessageBoxEventArgs messageBoxEventArgs)
        {
            var ownerWindow = owner == null ? null : Window.GetWindow(owner);
            var result = CustomMessageBox.Show(ownerWindow, messageBoxEventArgs.Message, messageBoxEventArgs.Caption,
                messageBoxEventArgs.Button, messageBoxEventArgs.Image, MessageBoxResult.None);
            messageBoxEventArgs.Callback?.Invoke(result);
        }
    }
}
