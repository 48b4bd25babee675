/*
 * Idle state: building it closes the app switcher, moves are ignored, and it moves to OpeningState
 * only when the touchpad enters three-finger moving and the module reports the switcher can be
 * shown.
 */
using Tobii.EyeX.Interaction.Modules.AppSwitcher;
using Tobii.EyeX.Interaction.Modules.TouchPad;
using Tobii.EyeX.Interaction.Modules.TouchPad.States;

namespace Tobii.EyeX.Interaction.Features.TouchpadAppSwitching
{
    public class ClosedState : IAppSwitcherTouchpadState
    {
        public ClosedState(IAppSwitcherTouchpadStateFactory appSwitcherTouchpadStateFactory, AppSwitcherModule appSwitcherModule)
        {
            _appSwitcherTouchpadStateFactory = appSwitcherTouchpadStateFactory;
            _appSwitcherModule = appSwitcherModule;
            // Because closing happens here, every transition into ClosedState closes the switcher.
            _appSwitcherModule.Close();
        }

        public IAppSwitcherTouchpadState OnTouchpadMoved(TouchpadMoveEventArgs e)
        {
            return this;
        }

        public IAppSwitcherTouchpadState OnTouchPadStateChanged(TouchPadStateChangedEventArgs e)
        {
            // Both conditions must hold; a three-finger move while the switcher cannot be shown
            // keeps this state.
            if (e.NewState is ThreeFingerMovingState && _appSwitcherModule.CanShowAppSwitcher())
            {
                return _appSwitcherTouchpadStateFactory.Create<OpeningState>();
            }

            return this;
        }

        private readonly IAppSwitcherTouchpadStateFactory _appSwitcherTouchpadStateFactory;
        readonly AppSwitcherModule _appSwitcherModule;
    }
}
