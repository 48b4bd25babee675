/*
 * Creation contract for dialogs, implemented by ConfirmationDialogFactory.
 */
namespace Tobii.EyeX.Interaction.Modules.NotificationArea.ConfirmationDialog
{
    public interface IConfirmationDialogFactory
    {
        IConfirmationDialog Create(ConfirmationDialogValues dialogValues);
    }
}
