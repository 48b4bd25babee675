/*
 * Plain mutable fields handed to the factory; a caption left null hides its button or checkbox in
 * the dialog.
 */
using System;

namespace Tobii.EyeX.Interaction.Modules.NotificationArea.ConfirmationDialog
{
    public class ConfirmationDialogValues
    {
        public string Title;
        public string Description;

        public Action ConfirmAction;
        public Action CancelAction;
        public string ConfirmButtonName;
        public string CancelButtonName;
        public string CheckboxName;
    }
}
