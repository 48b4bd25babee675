using System;
using System.Threading.Tasks;
using Tobii.EyeX.Common.Interop;
using Tobii.Tech.NETCommon.Interop;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Gaze;
using Tobii.EyeX.Interaction.Modules.TouchPad.States;
using Math = System.Math;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Modules.TouchPad.Behaviors
{
    /// <summary>
    /// Turns a two-finger move on the touchpad into a two-contact injected touch gesture centred on
    /// the gaze point, so pinches act where the user looks.
    /// </summary>
    public class TouchInjectPinchBehavior : RunnableBase, IAcquireTouchPad
    {
        private readonly ITouchPadStateMachine _touchPadStateMachine;
        private readonly ITouchpadService _touchpadService;
        private readonly IGazeManager _gazeManager;
        private readonly User32Facade _user32;
        private bool _initialized;
        private int _leftFingerIndex;
        private int _rightFingerIndex;
        private bool _isRunning;
        public event EventHandler AcquireTouchPadChanged = (a, b) => { };

        private readonly User32Facade.PointerTouchInfo[] contacts = new User32Facade.PointerTouchInfo[2];

        /// <summary>
        /// The touchpad is claimed only once the first touch-down has been injected, and is
        /// released when the state machine reaches ExhaustedState.
        /// </summary>
        public bool AcquireTouchPad => _initialized;

        public TouchInjectPinchBehavior(ITouchPadStateMachine touchPadStateMachine, 
            ITouchpadService touchpadService,
            IGazeManager gazeManager, 
            User32Facade user32)
        {
            _touchPadStateMachine = touchPadStateMachine;
            _touchpadService = touchpadService;
            _gazeManager = gazeManager;
            _user32 = user32;
        }

        protected override Task OnRun()
        {
            var touchpadDevice = _touchpadService.Device;
            if (touchpadDevice != null)
            {
                _touchPadStateMachine.StateChanged += TouchPadStateChanged;
                touchpadDevice.RegisterAcquirer(this);
            }
            return Task.CompletedTask;
        }

        protected override Task OnHalt()
        {
            _touchPadStateMachine.StateChanged -= TouchPadStateChanged;
            return Task.CompletedTask;
        }

        private void TouchPadStateChanged(object sender, TouchPadStateChangedEventArgs e)
        {
            if (e.NewState is TwoFingerMovingState)
            {
                // Injection is initialised on every entry to TwoFingerMovingState; the contact
                // limit of 20 is well above the two contacts used.
                _user32.InitializeTouchInjection(20,
                    User32Facade.TouchFeedback.TOUCH_FEEDBACK_INDIRECT);
                _isRunning = true;
                _touchpadService.Events.Moved += OnTouchpadMoved;
            }
            else if (e.NewState is ExhaustedState)
            {
                _isRunning = false;
                _touchpadService.Events.Moved -= OnTouchpadMoved;
                // The UP frame is sent before _initialized is cleared so that the injected
                // contacts are released even while no new gesture is running.
                EndTouchInjection();
                _initialized = false;
                AcquireTouchPadChanged(this, null);
            }
        }

        private void OnTouchpadMoved(object sender, TouchpadMoveEventArgs e)
        {
            // Moves with any other number of fingers are ignored, so fingers[0] and fingers[1]
            // always exist below.
            if (e.Fingers.FingersDownCount != 2)
            {
                return;
            }

            if (!_isRunning)
            {
                return;
            }

            var fingers = e.Fingers;

            if (!_initialized)
            {
                // The first qualifying move only places the contacts and sends DOWN; its deltas
                // are not applied.
                InitTouchInjection(fingers);
                _initialized = true;
                AcquireTouchPadChanged(this, null);
            }
            else if(_initialized)
            {

                // Every frame after the DOWN frame must carry UPDATE with INCONTACT, or the
                // contacts are not seen as moving.
                contacts[0].PointerInfo.PointerFlags = User32Facade.PointerFlags.INRANGE | User32Facade.PointerFlags.INCONTACT | User32Facade.PointerFlags.UPDATE;
                contacts[1].PointerInfo.PointerFlags = User32Facade.PointerFlags.INRANGE | User32Facade.PointerFlags.INCONTACT | User32Facade.PointerFlags.UPDATE;


                var leftFingerDeltaX = fingers[_leftFingerIndex].Delta.X;
                var leftFingerDeltaY = fingers[_leftFingerIndex].Delta.Y;

                var leftFingerDeltaXSign = Math.Sign(leftFingerDeltaX);
                var leftFingerDeltaYSign = Math.Sign(leftFingerDeltaY);

                float leftFingerTraveledX = 0;
                float leftFingerTraveledY = 0;

                var rightFingerDeltaX = fingers[_rightFingerIndex].Delta.X;
                var rightFingerDeltaY = fingers[_rightFingerIndex].Delta.Y;

                var rightFingerDeltaXSign = Math.Sign(rightFingerDeltaX);
                var rightFingerDeltaYSign = Math.Sign(rightFingerDeltaY);

                float rightFingerTraveledX = 0;
                float rightFingerTraveledY = 0;

                // Each pass moves a contact at most one pixel per axis and counts 25 delta units
                // for it, so a delta of 100 takes 4 passes and moves 4 pixels, with one injected
                // frame per pass.
                while (leftFingerTraveledX < Math.Abs(leftFingerDeltaX) || leftFingerTraveledY < Math.Abs(leftFingerDeltaY)
                    || rightFingerTraveledX < Math.Abs(rightFingerDeltaX) || rightFingerTraveledY < Math.Abs(rightFingerDeltaY))
                {

                    if (leftFingerTraveledX < Math.Abs(leftFingerDeltaX))
                    {
                        contacts[0].PointerInfo.PixelLocation = new Win32Point(
                            contacts[0].PointerInfo.PixelLocation.X + leftFingerDeltaXSign,
                            contacts[0].PointerInfo.PixelLocation.Y);
                        leftFingerTraveledX += Math.Abs(25);
                    }

                    if (leftFingerTraveledY < Math.Abs(leftFingerDeltaY))
                    {
                        contacts[0].PointerInfo.PixelLocation = new Win32Point(
                            contacts[0].PointerInfo.PixelLocation.X,
                            contacts[0].PointerInfo.PixelLocation.Y - leftFingerDeltaYSign);
                        leftFingerTraveledY += Math.Abs(25);
                    }


                    if (rightFingerTraveledX < Math.Abs(rightFingerDeltaX))
                    {
                        contacts[1].PointerInfo.PixelLocation = new Win32Point(
                            contacts[1].PointerInfo.PixelLocation.X + rightFingerDeltaXSign,
                            contacts[1].PointerInfo.PixelLocation.Y);
                        rightFingerTraveledX += Math.Abs(25);
                    }

                    if (rightFingerTraveledY < Math.Abs(rightFingerDeltaY))
                    {
                        contacts[1].PointerInfo.PixelLocation = new Win32Point(
                            contacts[1].PointerInfo.PixelLocation.X,
                            contacts[1].PointerInfo.PixelLocation.Y - rightFingerDeltaYSign);
                        rightFingerTraveledY += Math.Abs(25);
                    }

                    _user32.InjectTouchInput(contacts.Length, contacts);

                }  

            }
        }

        private void InitTouchInjection(FingerGroup fingers)
        {

            Vector2 gazePoint = _gazeManager.GetSuggestedFixationPoint();

            // With equal X both indices become 1, so the same finger drives both contacts until
            // the next gesture.
            _leftFingerIndex = fingers[0].Position.X < fingers[1].Position.X ? 0 : 1;
            _rightFingerIndex = fingers[0].Position.X > fingers[1].Position.X ? 0 : 1;

            var finger0 = fingers[0];
            var finger1 = fingers[1];

            var leftFinger = fingers[_leftFingerIndex];
            var rightFinger = fingers[_rightFingerIndex];

            var upperFinger = finger0.Position.Y < finger1.Position.Y ? finger0 : finger1;

            var absXdiff = Math.Abs(leftFinger.Position.X - rightFinger.Position.X);
            var absYdiff = Math.Abs(leftFinger.Position.Y - rightFinger.Position.Y);

            // The midpoint of the two fingers, expressed in touchpad units.
            var midPoint = new System.Windows.Point(leftFinger.Position.X + absXdiff / 2, upperFinger.Position.Y + absYdiff / 2);

            var diffLeftPxX = midPoint.X - leftFinger.Position.X;
            var diffLeftPxY = midPoint.Y - leftFinger.Position.Y;

            var diffRightPxX = midPoint.X - rightFinger.Position.X;
            var diffRightPxY = midPoint.Y - rightFinger.Position.Y;

            // Each touchpad unit of a finger's offset from the midpoint becomes 250 screen pixels
            // from the gaze point; an offset of 0.1 places the contact 25 px away.
            int scaleBy = 250;

            var initLeftFingerPositionX = gazePoint.X - diffLeftPxX * scaleBy;
            // Y is added rather than subtracted because of the inverted Y axis described above.
            var initLeftFingerPositionY = gazePoint.Y + diffLeftPxY * scaleBy;
            var initRightFingerPositionX = gazePoint.X - (diffRightPxX) * scaleBy;
            var initRightFingerPositionY = gazePoint.Y + (diffRightPxY) * scaleBy;

            // Pointer ids 1 and 2 have to stay the same across DOWN, UPDATE and UP frames for the
            // system to treat them as the same contacts.
            contacts[0] = MakePointerTouchInfo((int)initLeftFingerPositionX, (int)initLeftFingerPositionY, 4, 1);
            contacts[1] = MakePointerTouchInfo((int)initRightFingerPositionX, (int)initRightFingerPositionY, 4, 2);

            contacts[0].PointerInfo.PointerFlags = User32Facade.PointerFlags.DOWN | User32Facade.PointerFlags.INRANGE | User32Facade.PointerFlags.INCONTACT;
            contacts[1].PointerInfo.PointerFlags = User32Facade.PointerFlags.DOWN | User32Facade.PointerFlags.INRANGE | User32Facade.PointerFlags.INCONTACT;

            _user32.InjectTouchInput(contacts.Length, contacts);
        }

        private void EndTouchInjection()
        {
            contacts[0].PointerInfo.PointerFlags = User32Facade.PointerFlags.UP;
            contacts[1].PointerInfo.PointerFlags = User32Facade.PointerFlags.UP;
            _user32.InjectTouchInput(contacts.Length, contacts);
        }

        private User32Facade.PointerTouchInfo MakePointerTouchInfo(int x, int y, int radius, uint id, uint orientation = 90, uint pressure = 32000)
        {
            var contact = new User32Facade.PointerTouchInfo();
            contact.PointerInfo.PointerType = User32Facade.PointerInputType.TOUCH;
            contact.TouchFlags = User32Facade.TouchFlags.NONE;
            contact.Orientation = orientation;
            contact.Pressure = pressure;
            contact.PointerInfo.PointerFlags = User32Facade.PointerFlags.DOWN | User32Facade.PointerFlags.INRANGE |
                                                 User32Facade.PointerFlags.INCONTACT;
            contact.TouchMasks = User32Facade.TouchMask.CONTACTAREA | User32Facade.TouchMask.ORIENTATION | User32Facade.TouchMask.PRESSURE;
            contact.PointerInfo.PixelLocation = new Win32Point(x, y);
            contact.PointerInfo.PointerId = id;
            // The contact area is the square of the given radius around the contact point.
            contact.ContactArea = new Win32Rect(x - radius, y - radius, x + radius, y + radius);
            return contact;
        }
    }
}
