/*
 * Keeps the app switcher open until the first finger moves, then hands back a ClosedState obtained
 * from the factory. Touchpad state changes never cause a transition.
 */
namespace Tobii.EyeX.Interaction.Features.TouchpadAppSwitching
{
    public class StayOpenState : IAppSwitcherTouchpadState
    {
        private readonly IAppSwitcherTouchpadStateFactory _appSwitcherTouchpadStateFactory;

        public StayOpenState(IAppSwitcherTouchpadStateFactory appSwitcherTouchpadStateFactory)
        {
            _appSwitcherTouchpadStateFactory = appSwitcherTouchpadStateFactory;
        }

        public IAppSwitcherTouchpadState OnTouchpadMoved(Modules.TouchPad.TouchpadMoveEventArgs e)
        {
            if (e.FirstFinger.FingerState.Moving)
            {
                return _appSwitcherTouchpadStateFactory.Create<ClosedState>();
            }
            // Returning the same instance tells the caller that no transition happened, so a
            // stationary first finger keeps this state.
            return this;
        }

        public IAppSwitcherTouchpadState OnTouchPadStateChanged(Modules.TouchPad.States.TouchPadStateChangedEventArgs e)
        {
            return this;
        }
    }
}
