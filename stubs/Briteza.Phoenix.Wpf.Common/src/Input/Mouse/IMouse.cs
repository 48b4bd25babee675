// Stands in for the host app's mouse service (the host is not in the tree): moves, clicks and scrolls the Windows cursor.
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;

namespace Briteza.Phoenix.Wpf.Common.Input.Mouse
{
    public interface IMouse
    {
        /// <summary>The cursor position in screen pixels.</summary>
        Point CursorPosition { get; set; }
        void Click(MouseButton button, int clicks);
        void Press(MouseButton button);
        void Release(MouseButton button);
        /// <summary>Turns the wheel by the given amounts (120 is one notch; positive is up or right).</summary>
        void Scroll(int verticalAmount, int horizontalAmount);
    }

    /// <summary>Drives the cursor with user32 GetCursorPos, SetCursorPos and mouse_event.</summary>
    public class Mouse : IMouse
    {
        private const uint LeftDown = 0x0002, LeftUp = 0x0004, RightDown = 0x0008, RightUp = 0x0010, MiddleDown = 0x0020, MiddleUp = 0x0040;
        private const uint Wheel = 0x0800, HorizontalWheel = 0x1000;

        public Point CursorPosition
        {
            get
            {
                GetCursorPos(out var point);
                return new Point(point.X, point.Y);
            }
            set => SetCursorPos((int) value.X, (int) value.Y);
        }

        public void Click(MouseButton button, int clicks)
        {
            for (var i = 0; i < clicks; i++)
            {
                Press(button);
                Release(button);
            }
        }

        public void Press(MouseButton button)
            => mouse_event(button switch { MouseButton.Right => RightDown, MouseButton.Middle => MiddleDown, _ => LeftDown }, 0, 0, 0, 0);

        public void Release(MouseButton button)
            => mouse_event(button switch { MouseButton.Right => RightUp, MouseButton.Middle => MiddleUp, _ => LeftUp }, 0, 0, 0, 0);

        public void Scroll(int verticalAmount, int horizontalAmount)
        {
            if (verticalAmount != 0)
                mouse_event(Wheel, 0, 0, verticalAmount, 0);
            if (horizontalAmount != 0)
                mouse_event(HorizontalWheel, 0, 0, horizontalAmount, 0);
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct NativePoint
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(out NativePoint point);

        [DllImport("user32.dll")]
        private static extern bool SetCursorPos(int x, int y);

        [DllImport("user32.dll")]
        private static extern void mouse_event(uint flags, int dx, int dy, int data, nuint extraInfo);
    }
}
