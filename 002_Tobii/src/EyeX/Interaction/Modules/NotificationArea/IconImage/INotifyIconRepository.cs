/*
 * Looks icons up by name, with a clearable cache, temporary icons and explicit destruction.
 */
namespace Tobii.EyeX.Interaction.Modules.NotificationArea.IconImage
{
    public interface INotifyIconRepository
    {
        IIcon GetIcon(string iconName);
        void ClearCache();
        IIcon TempIcon(string iconName);
        void DestroyIcon(IIcon icon);
    }
}
