using System.Windows;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Core.Win32
{
    /// <summary>
    /// A snapshot of a window's placement, bounds, foreground status and styles. Two snapshots are
    /// equal when all of these are, which is how a watched window is seen to have changed.
    /// </summary>
    public class WindowInfo
    {
        public WindowState State { get; set; }

        public Rectangle Rect { get; set; }

        public bool IsForeground { get; set; }

        public uint WindowStyles { get; set; }

        public User32Facade.WindowStyles WindowExStyles { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as WindowInfo;
            return other != null &&
                   State == other.State &&
                   Rect.Equals(other.Rect) &&
                   IsForeground == other.IsForeground &&
                   WindowStyles == other.WindowStyles &&
                   WindowExStyles == other.WindowExStyles;
        }

        public override int GetHashCode()
        {
            return Rect.GetHashCode() ^ (int)WindowStyles ^ (int)WindowExStyles;
        }
    }
}
