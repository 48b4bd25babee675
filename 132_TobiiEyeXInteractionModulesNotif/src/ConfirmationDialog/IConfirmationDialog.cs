/*
 * Contract for the dialog the factory returns: the caller sets captions and actions, the commands
 * drive the buttons, CheckboxChecked is read-only here, and Show and Close control display.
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
