/*
 * Builds a confirmation dialog from a ConfirmationDialogValues bundle.
 */
namespace Tobii.EyeX.Interaction.Modules.NotificationArea.ConfirmationDialog
{
    public interface IConfirmationDialogFactory
    {
        IConfirmationDialog Create(ConfirmationDialogValues dialogValues);
    }
}
