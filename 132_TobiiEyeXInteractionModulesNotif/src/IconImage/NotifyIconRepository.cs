using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using Tobii.EyeX.Interaction.Modules.NotificationArea.Properties;

namespace Tobii.EyeX.Interaction.Modules.NotificationArea.IconImage
{
    /// <summary>
    /// Caches Icon objects by resource name so repeated status changes and spinner ticks do not
    /// reload resources.
    /// </summary>
    public class NotifyIconRepository : INotifyIconRepository
    {
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool DestroyIcon(System.IntPtr handle);

        public void ClearCache()
        {
            // Runs under _cacheLock, so it does not overlap CacheIcon or GetIcon.
            lock (_cacheLock)
            {
                foreach (var icon in _iconCache)
                {
                    // Each cached icon is disposed, which releases its handle. Afterwards
                    // any Icon already handed out must not be used.
                    icon.Value.Dispose();
                }

                _iconCache.Clear();
            }
        }

        public Icon GetIcon(string iconName)
        {
            lock (_cacheLock)
            {
                CacheIcon(iconName);
                // An unknown name caches null (the "as" cast), so this returns null instead of
                // throwing.
                return _iconCache[iconName];
            }
        }

        /// <summary>
        ///     Dictionary to hold cached icons
        /// </summary>
        private readonly Dictionary<string, Icon> _iconCache = new Dictionary<string, Icon>();

        private readonly object _cacheLock = new object();

        /// <summary>
        ///     Caches the required icons.
        /// </summary>
        public void CacheIcon(string iconName)
        {
            lock (_cacheLock)
            {
                if (_iconCache.ContainsKey(iconName))
                {
                    return;
                }

                var icon = CreateIcon(iconName);
                _iconCache.Add(iconName, icon);
            }
        }

        private Icon CreateIcon(string iconName)
        {
            return Resources.ResourceManager.GetObject(iconName) as Icon;
        }
    }
}
