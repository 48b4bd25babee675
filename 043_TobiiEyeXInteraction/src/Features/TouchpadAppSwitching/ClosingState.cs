/*
 * Fade-out state reached from OpenState: the switcher is dimmed to 0.8 with gaze off, and vertical
 * finger movement adjusts opacity until it returns to OpenState or closes. Lifting the fingers or
 * leaving three-finger movement closes at once.
 */
using System;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Interaction.Modules.AppSwitcher;
using Tobii.EyeX.Interaction.Modules.TouchPad;
using Tobii.EyeX.Interaction.Modules.TouchPad.States;

namespace Tobii.EyeX.Interaction.Features.TouchpadAppSwitching
{
    public class ClosingState : IAppSwitcherTouchpadState
    {
        public ClosingState(IAppSwitcherTouchpadStateFactory appSwitcherTouchpadStateFactory, AppSwitcherModule appSwitcherModule)
        {
            _appSwitcherTouchpadStateFactory = appSwitcherTouchpadStateFactory;
            _appSwitcherModule = appSwitcherModule;

            // Starts partly faded and without gaze so the user sees that closing is in progress.
            _appSwitcherModule.SetOpacity(0.8);
            _appSwitcherModule.SetGazeEnabled(false);
        }

        public IAppSwitcherTouchpadState OnTouchpadMoved(TouchpadMoveEventArgs e)
        {
            // Moving down closes the app switcher
            _yRelative += e.FirstFinger.Delta.Y;
            // Clamping the accumulated Y to [-0.08, 0.1] bounds the opacity formula below to [0,
            // 1.8].
            _yRelative = MathHelper.Clamp(_yRelative, -0.08, 0.1);

            // Example: Y accumulated to +0.02 gives 0.8 + 0.2 = 1.0, which is over 0.9, so the
            // switcher reopens; -0.075 gives 0.05, which is under 0.1, so it closes.
            double opacity = 0.8 + Math.Min(1, _yRelative/0.1);
            if (opacity > 0.9)
            {
                return _appSwitcherTouchpadStateFactory.Create<OpenState>();
            }
            
            if (opacity < 0.1)
            {
                _appSwitcherModule.Close();
                return _appSwitcherTouchpadStateFactory.Create<ClosedState>();
            }

            // Reached only for opacities from 0.1 to 0.9, so the Max(0) floor never changes the
            // value here.
            _appSwitcherModule.SetOpacity(Math.Max(0, opacity));
            
            return this;
        }

        public IAppSwitcherTouchpadState OnTouchPadStateChanged(TouchPadStateChangedEventArgs e)
        {
            // The gesture ending, or the fingers leaving the three-finger moving state, commits to
            // closing.
            if (e.OldState is ThreeFingerMovingState || e.NewState is PristineState)
            {
                return _appSwitcherTouchpadStateFactory.Create<ClosedState>();
            }
            return this;
        }

        private double _yRelative = 0;

        private readonly IAppSwitcherTouchpadStateFactory _appSwitcherTouchpadStateFactory;
        readonly AppSwitcherModule _appSwitcherModule;
    }
}
