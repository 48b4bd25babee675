using System;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors
{
    /// <summary>
    /// Finds the top-level window whose title bar is under the cursor (WM_NCHITTEST answers HTCAPTION), and keeps
    /// it with the cursor position until Reset.
    /// </summary>
    public class WindowFinder
    {
        private const uint WmNcHitTest = 0x0084;
        private const int HtCaption = 2;
        private readonly User32Facade _user32Facade;

        public WindowFinder(User32Facade user32Facade)
        {
            _user32Facade = user32Facade;
        }

        public bool WindowFound => Window != IntPtr.Zero;

        public IntPtr Window { get; private set; }

        public Vector2 Position { get; private set; }

        public void GetWindowFromCursorPositionTitleBar()
        {
            Reset();
            if (!_user32Facade.GetCursorPos(out var point))
            {
                return;
            }

            var window = _user32Facade.GetAncestor(_user32Facade.WindowFromPoint(point), User32Facade.GARoot);
            if (window == IntPtr.Zero)
            {
                return;
            }

            var lParam = new IntPtr((point.Y << 16) | (point.X & 0xFFFF));
            if (_user32Facade.SendMessage(window, WmNcHitTest, IntPtr.Zero, lParam).ToInt64() == HtCaption)
            {
                Window = window;
                Position = new Vector2(point.X, point.Y);
            }
        }

        public void Reset()
        {
            Window = IntPtr.Zero;
        }
    }
}
