/*
 * Names two popup states: open, and ready to close.
 */
namespace Tobii.EyeX.Interaction.Modules.WindowsCore.ActionCenter
{
    internal enum PopupState
    {
        Open,
        ReadyToClose
    }
}
