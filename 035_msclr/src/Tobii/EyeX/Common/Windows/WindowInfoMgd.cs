using System;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Common.Windows
{
    /// <summary>
    /// A top-level window as the managed window cache holds it: bounds in physical pixels and a
    /// stacking value where a larger value is nearer the top.
    /// </summary>
    public class WindowInfoMgd
    {
        public IntPtr hwnd;
        public int z;
        public uint exStyle;
        public Rectangle winRect;
    }

    /// <summary>
    /// A window from the window cache, with the mask of where it is seen: maskCols by maskRows
    /// points, row by row, laid over maskRect.
    /// </summary>
    public class WindowInfoMgd2
    {
        public ulong hwnd;
        public int z;
        public Rectangle winRect;
        public int maskCols;
        public int maskRows;
        public Rectangle maskRect;
        public byte[] _points;

        public byte[] GetPoints()
        {
            return _points;
        }
    }

    /// <summary>
    /// What a window lookup tells the window cache about one window: its bounds and extended
    /// style.
    /// </summary>
    public class WindowInfoMgd2Extended : WindowInfoMgd2
    {
        public int ExStyle;
    }
}
