/*
 * Turns a ConfirmationDialogValues object into a new ConfirmationDialogViewModel by copying each
 * caption and action into it. The dialog is returned without being shown, so the caller must call
 * Show to display it.
 */
using Tobii.EyeX.Interaction.Modules.NotificationArea.ConfirmationDialog.ViewModels;

namespace Tobii.EyeX.Interaction.Modules.NotificationArea.ConfirmationDialog
{
    public class ConfirmationDialogFactory : IConfirmationDialogFactory
    {
        public IConfirmationDialog Create(ConfirmationDialogValues dialogValues)
        {
            // A null dialogValues throws NullReferenceException here, and CheckboxChecked starts
            // as false because the values have no field for it.
            return new ConfirmationDialogViewModel
            {
                Title = dialogValues.Title,
                Description = dialogValues.Description,
                ConfirmAction = dialogValues.ConfirmAction,
                CancelAction = dialogValues.CancelAction,
                ConfirmButtonName = dialogValues.ConfirmButtonName,
                CancelButtonName = dialogValues.CancelButtonName,
                CheckboxName = dialogValues.CheckboxName
            };
        }
    }
}
