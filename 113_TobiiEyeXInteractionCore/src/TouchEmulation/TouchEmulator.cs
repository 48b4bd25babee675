using System.Threading;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Core.TouchEmulation
{
    /// <summary>
    /// Injects touch gestures at screen positions. The mouse cursor is concealed during a gesture
    /// that starts while it is shown, and shown again after it.
    /// </summary>
    public class TouchEmulator
    {
        private const int ContactHoldTime = 40;

        private readonly MouseCursorConcealer _mouseCursorConcealer;
        private readonly User32Facade _user32 = new User32();

        public TouchEmulator(MouseCursorConcealer mouseCursorConcealer)
        {
            _mouseCursorConcealer = mouseCursorConcealer;
        }

        public bool ShowFeedback { get; set; }

        /// <summary>
        /// A finger down and up at the position, touching a square of the given radius in pixels.
        /// </summary>
        public bool Tap(Vector2 position, int contactRadius = 2)
        {
            var contact = new User32Facade.PointerTouchInfo();
            contact.PointerInfo.PointerType = User32Facade.PointerInputType.TOUCH;
            contact.PointerInfo.PixelLocation = new Win32Point((int)position.X, (int)position.Y);
            contact.TouchMasks = User32Facade.TouchMask.CONTACTAREA;
            contact.ContactArea = new Win32Rect((int)position.X - contactRadius, (int)position.Y - contactRadius,
                (int)position.X + contactRadius, (int)position.Y + contactRadius);

            var concealed = !MouseCursorConcealer.IsMouseCursorHidden;
            if (concealed)
            {
                _mouseCursorConcealer.ConcealCursor();
            }

            try
            {
                contact.PointerInfo.PointerFlags = User32Facade.PointerFlags.DOWN | User32Facade.PointerFlags.INRANGE | User32Facade.PointerFlags.INCONTACT;
                if (!_user32.InjectTouchInput(1, new[] { contact }))
                {
                    return false;
                }

                Thread.Sleep(ContactHoldTime);
                contact.PointerInfo.PointerFlags = User32Facade.PointerFlags.UP;
                return _user32.InjectTouchInput(1, new[] { contact });
            }
            finally
            {
                if (concealed)
                {
                    _mouseCursorConcealer.RestoreMouseCursor();
                }
            }
        }
    }
}
