using System;
using Tobii.EyeX.Interaction.Core.Input.Generic;
using Tobii.EyeX.Interaction.Core.TouchEmulation;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Core.Input.Runners
{
    /// <summary>
    /// Pans by dragging one injected touch contact: the first Pan puts it down at the
    /// configuration's start point, each Pan moves it by the velocity times the speed (in pixels,
    /// against the scroll direction, as a finger drags content), and Stop lifts it.
    /// </summary>
    public class TouchInjectionPanRunner : IPanRunner
    {
        private readonly TouchConfiguration _configuration;
        private readonly ITouchInjectionRunner _touchInjectionRunner;
        private readonly User32Facade _user32;
        private readonly int _speed;
        private Vector2 _position;

        public TouchInjectionPanRunner(TouchConfiguration configuration, ITouchInjectionRunner touchInjectionRunner, User32Facade user32, int speed)
        {
            _configuration = configuration;
            _touchInjectionRunner = touchInjectionRunner;
            _user32 = user32;
            _speed = speed;
        }

        public bool IsRunning { get; private set; }

        public void Pan(Vector2 velocity, Rectangle bounds, IntPtr windowHandle)
        {
            if (!IsRunning)
            {
                _position = _configuration.StartPoint;
                IsRunning = Inject(User32Facade.PointerFlags.DOWN | User32Facade.PointerFlags.INRANGE | User32Facade.PointerFlags.INCONTACT);
                return;
            }

            _position = new Vector2(_position.X - velocity.X * _speed / 120.0, _position.Y + velocity.Y * _speed / 120.0);
            Inject(User32Facade.PointerFlags.UPDATE | User32Facade.PointerFlags.INRANGE | User32Facade.PointerFlags.INCONTACT);
        }

        public void Jump(Vector2 jumpDelta, Rectangle bounds, IntPtr windowHandle, double noNewScrollMessagesDuration)
        {
            Stop();
            _position = _configuration.StartPoint;
            if (!Inject(User32Facade.PointerFlags.DOWN | User32Facade.PointerFlags.INRANGE | User32Facade.PointerFlags.INCONTACT))
            {
                return;
            }

            _position = new Vector2(_position.X - jumpDelta.X, _position.Y + jumpDelta.Y);
            Inject(User32Facade.PointerFlags.UPDATE | User32Facade.PointerFlags.INRANGE | User32Facade.PointerFlags.INCONTACT);
            Inject(User32Facade.PointerFlags.UP);
        }

        public void Flick(Vector2 direction, Rectangle bounds, IntPtr windowHandle)
        {
            throw new NotSupportedException();
        }

        public void Stop()
        {
            if (!IsRunning)
            {
                return;
            }

            IsRunning = false;
            Inject(User32Facade.PointerFlags.UP);
        }

        private bool Inject(User32Facade.PointerFlags flags)
        {
            var contact = new User32Facade.PointerTouchInfo();
            contact.PointerInfo.PointerType = User32Facade.PointerInputType.TOUCH;
            contact.PointerInfo.PointerFlags = flags;
            contact.PointerInfo.PixelLocation = new Win32Point((int)_position.X, (int)_position.Y);
            return _user32.InjectTouchInput(1, new[] { contact });
        }
    }
}
