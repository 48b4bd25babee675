/*
 * Performs a left click whose release is deferred. LeftClick presses the button at once and
 * subscribes to the mouse's MouseDown event. It then schedules, through the throttled dispatcher
 * invoker in Delay mode, an action that unsubscribes and releases the button after mouseUpDelay.
 * TryStop unsubscribes and cancels any pending release, reporting whether the invoker stopped
 * something.
 */
using System.Windows.Input;
using System.Windows.Threading;
using Tobii.EyeX.Interaction.Core.Input;
using Tobii.EyeX.Interaction.Core.Utils;
using Tobii.Tech.NETCommon.Input.EventArguments;
using Tobii.Tech.NETCommon.Input.Mouse;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Modules.TouchPad.Behaviors.TouchClickInteraction
{
    public partial class MouseClickWithDelayedRelease
    {
        private readonly Dispatcher _dispatcher;
        private readonly IMouse _mouse;
        private readonly ThrottledDispatcherInvoker _throttledInvoker;

        public MouseClickWithDelayedRelease(Dispatcher dispatcher, IMouse mouse)
        {
            _dispatcher = dispatcher;
            _mouse = mouse;
            _throttledInvoker = new ThrottledDispatcherInvoker(dispatcher);
        }

        public void LeftClick(int mouseUpDelay)
        {
            InputHelper.MouseButtonAction(MouseButton.Left, InputHelper.MouseAction.Press);
            // Subscribed only while a release is pending; both the scheduled release and TryStop
            // remove it.
            _mouse.MouseDown += OnMouseDown;
            // Delay means a second click before the delay ends pushes the release back
            // instead of queueing another one.
            _throttledInvoker.Trigger(() =>
            {
                _mouse.MouseDown -= OnMouseDown;
                InputHelper.MouseButtonAction(MouseButton.Left, InputHelper.MouseAction.Release);
            }, mouseUpDelay, TriggerMethod.Delay);
        }

        public bool TryStop()
        {
            _mouse.MouseDown -= OnMouseDown;
            // If the pending release is cancelled, the button pressed by LeftClick is not released
            // here.
            return _throttledInvoker.TryStop();
        }
    }
}
