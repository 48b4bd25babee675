/*
 * Contract for a confirmation dialog. It has settable title, description, button and checkbox
 * labels, Action callbacks for confirm and cancel, and read-only commands. Show and Close control
 * it, and IsOpened reports whether it is open.
 */
using System;
using System.Windows.Input;

namespace Tobii.EyeX.Interaction.Modules.NotificationArea.ConfirmationDialog
{
    public interface IConfirmationDialog
    {
        string Title { get; set; }
        string Description { get; set; }
        Action ConfirmAction { get; set; }
        Action CancelAction { get; set; }
        ICommand ConfirmCommand { get; }
        ICommand CancelCommand { get; }
        ICommand CloseCommand { get; }
        string ConfirmButtonName { get; set; }
        string CancelButtonName { get; set; }
        string CheckboxName { get; set; }
        bool CheckboxChecked { get; }
        bool IsOpened { get; }
        void Show();
        void Close();
    }
}
