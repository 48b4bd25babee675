/*
 * Handles the unblurred state. Entry removes the blur smoothly. An absence report blurs at once
 * when its timeout is zero, or otherwise after the timeout. Presence, HID input, Stop and Halt all
 * cancel a pending delayed blur, so any sign of the user within the timeout keeps the screen
 * clear.
 */
using System;
using Tobii.JalmeTro.Interaction.Core.Utils;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.JalmeTro.Interaction.Modules.Presence.PrivacyBlur
{
    internal class NormalState : StateBase
    {
        private readonly ThrottledInvoker _delayedBlurInvoker;

        public NormalState(PrivacyBlurStateManager manager, ITimerFactory timerFactory)
            : base(manager)
        {
            _delayedBlurInvoker = new ThrottledInvoker(timerFactory);
        }

        public override PrivacyBlurState Id => PrivacyBlurState.Normal;

        public override void Start(BlurStateChangedReason? reason)
        {
            Manager.UnBlurSmoothly(reason);
        }

        public override void Stop() 
        {
            _delayedBlurInvoker.Reset();
        }

        public override void Halt()
        {
            this.LogInfo("[Normal]: halted. Reset blur invoker");
            _delayedBlurInvoker.Reset();
        }

        public override void DetectedPresence(BlurStateChangedReason reason = BlurStateChangedReason.DetectedPresence)
        {
            // The reason argument is ignored; any presence report only cancels the pending blur.
            _delayedBlurInvoker.Reset();
        }

        public override void HidInput()
        {
            _delayedBlurInvoker.Reset();
        }

        public override void DetectedAbsence(
            TimeSpan blurTimeout, 
            BlurStateChangedReason reason = BlurStateChangedReason.DetectedAbsence)
        {
            this.LogInfo($"[Normal]: absence detected. Will blur in {blurTimeout.TotalSeconds} seconds.");
            // A zero or negative timeout, such as TimeSpan.Zero, counts as "blur now" and skips
            // the timer.
            if (blurTimeout.TotalMilliseconds < double.Epsilon)
            {
                Manager.GoToState(PrivacyBlurState.Blurred, reason);
            }
            else
            {
                // With a 30 s timeout, the blur fires 30 s later unless presence, HID input, Stop
                // or Halt resets the invoker first.
                _delayedBlurInvoker.Trigger(
                    () => Manager.GoToState(PrivacyBlurState.Blurred, reason), blurTimeout);
            }
        }
    }
}
