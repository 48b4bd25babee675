/*
 * Adapts the IDialog calls to CustomMessageBox. Each method maps the MessageBoxIcon to a WPF
 * MessageBoxImage, shows the box with the given texts and buttons, and maps the returned
 * MessageBoxResult back to a MessageBoxResponse.
 */
using System.Windows;
using Tobii.Configuration.Common.Presentation.Controls;

namespace Tobii.Configuration.Common.Presentation
{
    public class Dialog : IDialog
    {
        public MessageBoxResponse ShowYesNoDialog(string message, string title, MessageBoxIcon icon)
        {
            var image = MessageBoxIconToImage(icon);
            // MessageBoxResult.Yes is passed as the default-result argument alongside the Yes/No
            // buttons.
            var result = CustomMessageBox.Show(message, title, MessageBoxButton.YesNo, image, MessageBoxResult.Yes);
            return MessageBoxResultToResponse(result);
        }

        public MessageBoxResponse ShowOkCancel(string messageBoxText, string caption, string okButtonText, string cancelButtonText, MessageBoxIcon icon)
        {
            var image = MessageBoxIconToImage(icon);
            // The caller's own button texts are passed through unchanged.
            var result = CustomMessageBox.ShowOkCancel(messageBoxText, caption, okButtonText, cancelButtonText, image);
            return MessageBoxResultToResponse(result);
        }

        public MessageBoxResponse ShowOk(string messageBoxText, string caption, string okButtonText, MessageBoxIcon icon)
        {
            var image = MessageBoxIconToImage(icon);
            var result = CustomMessageBox.ShowOk(messageBoxText, caption, okButtonText, image);
            return MessageBoxResultToResponse(result);
        }

        /// <summary>
        /// Warning maps to Exclamation and Error to Error; None and any other icon value give no
        /// image.
        /// </summary>
        private static MessageBoxImage MessageBoxIconToImage(MessageBoxIcon icon)
        {
            return icon switch
            {
                MessageBoxIcon.Warning => MessageBoxImage.Exclamation,
                MessageBoxIcon.Error => MessageBoxImage.Error,
                MessageBoxIcon.None => MessageBoxImage.None,
                _ => MessageBoxImage.None
            };
        }

        /// <summary>
        /// Only Yes, No, OK and Cancel map across; any other result, such as MessageBoxResult.None,
        /// becomes MessageBoxResponse.None.
        /// </summary>
        private static MessageBoxResponse MessageBoxResultToResponse(MessageBoxResult result)
        {
            return result switch
            {
                MessageBoxResult.Yes => MessageBoxResponse.Yes,
                MessageBoxResult.No => MessageBoxResponse.No,
                MessageBoxResult.OK => MessageBoxResponse.Ok,
                MessageBoxResult.Cancel => MessageBoxResponse.Cancel,
                _ => MessageBoxResponse.None
            };
        }
    }
}
