/*
 * Message box abstraction with yes/no, OK/cancel and OK dialogs. Each takes text, a caption,
 * optional button labels and an icon, and returns the answer as a MessageBoxResponse.
 */
namespace Tobii.Configuration.Common.Presentation
{
    public interface IDialog
    {
        MessageBoxResponse ShowYesNoDialog(string message, string title, MessageBoxIcon icon);

        MessageBoxResponse ShowOkCancel(string messageBoxText, string caption, string okButtonText, string cancelButtonText, MessageBoxIcon icon);

        MessageBoxResponse ShowOk(string messageBoxText, string caption, string okButtonText, MessageBoxIcon icon);
    }

    public enum MessageBoxIcon
    {
        None,
        Warning,
        Error
    }

    public enum MessageBoxResponse
    {
        /// <summary>
        /// None is the default value and differs from every button answer.
        /// </summary>
        None,
        Yes,
        No,
        Ok,
        Cancel
    }
}
