/*
 * Contract for getting Icon objects by name, with explicit caching of named icons and clearing of
 * that cache.
 */
#region

using System.Drawing;

#endregion

namespace Tobii.EyeX.Interaction.Modules.NotificationArea.IconImage
{
    public interface INotifyIconRepository
    {
        Icon GetIcon(string iconName);
        void CacheIcon(string iconName);
        void ClearCache();
    }
}
