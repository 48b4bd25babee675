using System;
using System.Windows;

namespace Tobii.Configuration.Common.Presentation.Controls
{
    /// <summary>
    /// A message box a view model asks its view to show; Callback receives the button chosen.
    /// </summary>
    public class MessageBoxEventArgs : EventArgs
    {
        public MessageBoxEventArgs(string message, string caption, MessageBoxButton button, MessageBoxImage image, Action<MessageBoxResult> callback)
        {
            Message = message;
            Caption = caption;
            Button = button;
            Image = image;
            Callback = callback;
        }

        public string Message { get; }

        public string Caption { get; }

        public MessageBoxButton Button { get; }

        public MessageBoxImage Image { get; }

        public Action<MessageBoxResult> Callback { get; }
    }

    public static class MessageBoxEventArgsFactory
    {
        public static MessageBoxEventArgs CreateYesNoMessageBoxEventArgs(string message, string caption, MessageBoxImage image, Action<MessageBoxResult> callback)
        {
            return new MessageBoxEventArgs(message, caption, MessageBoxButton.YesNo, image, callback);
        }
    }
}
