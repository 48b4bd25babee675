using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Tobii.Tech.NETCommon.Interop;

namespace Tobii.EyeX.Interaction.Core.Utils
{
    /// <summary>
    /// Injects input as if it came from the user's own devices. Positions are normalized on the
    /// virtual desktop: (0, 0) is its upper left corner and (1, 1) its lower right.
    /// </summary>
    public static class InputHelper
    {
        /// <summary>
        /// What to do with a mouse button. Down/MouseDown/Press press it, Up/MouseUp/Release/LeftButtonUp
        /// release it, Click does both.
        /// </summary>
        public enum MouseAction
        {
            Click,
            Down,
            Up,
            MouseDown = Down,
            MouseUp = Up,
            Press = Down,
            Release = Up,
            LeftButtonUp = Up
        }

        private const uint InputMouse = 0;
        private const uint MouseEventMove = 0x0001;
        private const uint MouseEventLeftDown = 0x0002;
        private const uint MouseEventLeftUp = 0x0004;
        private const uint MouseEventRightDown = 0x0008;
        private const uint MouseEventRightUp = 0x0010;
        private const uint MouseEventMiddleDown = 0x0020;
        private const uint MouseEventMiddleUp = 0x0040;
        private const uint MouseEventWheel = 0x0800;
        private const uint MouseEventHorizontalWheel = 0x01000;
        private const uint MouseEventVirtualDesk = 0x4000;
        private const uint MouseEventAbsolute = 0x8000;
        private const double AbsoluteRange = 65535.0;

        private static readonly User32Facade User32 = new User32();

        /// <summary>
        /// One wheel event of the given delta (120 is one notch); positive scrolls up or right.
        /// </summary>
        public static void MouseFreeScroll(int delta, Orientation orientation)
        {
            var input = new User32Facade.Input { Type = InputMouse };
            input.Data.Mouse.MouseData = unchecked((uint)delta);
            input.Data.Mouse.Flags = orientation == Orientation.Vertical ? MouseEventWheel : MouseEventHorizontalWheel;
            Send(input);
        }

        /// <summary>
        /// Moves the cursor to a normalized virtual-desktop position.
        /// </summary>
        public static void SetMousePosNormalized(Point normalizedPosition)
        {
            Send(AbsoluteMove(normalizedPosition));
        }

        /// <summary>
        /// Presses, releases or clicks the button where the cursor is.
        /// </summary>
        public static void MouseButtonAction(MouseButton button, MouseAction action)
        {
            Send(ButtonInputs(button, action, null).ToArray());
        }

        /// <summary>
        /// Moves the cursor to the normalized virtual-desktop position, then presses, releases or
        /// clicks the button there, in one injected sequence.
        /// </summary>
        public static void MouseButtonAction(MouseButton button, MouseAction action, Point normalizedPosition)
        {
            Send(ButtonInputs(button, action, normalizedPosition).ToArray());
        }

        private static List<User32Facade.Input> ButtonInputs(MouseButton button, MouseAction action, Point? normalizedPosition)
        {
            var inputs = new List<User32Facade.Input>();
            if (normalizedPosition.HasValue)
            {
                inputs.Add(AbsoluteMove(normalizedPosition.Value));
            }

            GetButtonFlags(button, out var downFlag, out var upFlag);
            if (action == MouseAction.Down || action == MouseAction.Click)
            {
                inputs.Add(new User32Facade.Input { Type = InputMouse, Data = { Mouse = { Flags = downFlag } } });
            }

            if (action == MouseAction.Up || action == MouseAction.Click)
            {
                inputs.Add(new User32Facade.Input { Type = InputMouse, Data = { Mouse = { Flags = upFlag } } });
            }

            return inputs;
        }

        private static void GetButtonFlags(MouseButton button, out uint downFlag, out uint upFlag)
        {
            switch (button)
            {
                case MouseButton.Right:
                    downFlag = MouseEventRightDown;
                    upFlag = MouseEventRightUp;
                    break;
                case MouseButton.Middle:
                    downFlag = MouseEventMiddleDown;
                    upFlag = MouseEventMiddleUp;
                    break;
                default:
                    downFlag = MouseEventLeftDown;
                    upFlag = MouseEventLeftUp;
                    break;
            }
        }

        private static User32Facade.Input AbsoluteMove(Point normalizedPosition)
        {
            var input = new User32Facade.Input { Type = InputMouse };
            input.Data.Mouse.X = (int)(normalizedPosition.X * AbsoluteRange);
            input.Data.Mouse.Y = (int)(normalizedPosition.Y * AbsoluteRange);
            input.Data.Mouse.Flags = MouseEventMove | MouseEventAbsolute | MouseEventVirtualDesk;
            return input;
        }

        private static void Send(params User32Facade.Input[] inputs)
        {
            if (inputs.Length == 0)
            {
                return;
            }

            User32.SendInput((uint)inputs.Length, inputs, Marshal.SizeOf(typeof(User32Facade.Input)));
        }
    }
}
