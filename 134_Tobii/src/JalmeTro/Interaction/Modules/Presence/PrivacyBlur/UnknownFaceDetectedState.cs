/*
 * Handles the state in which a face is seen but not recognized while face id is on. Entry blurs
 * the screen and raises the unknown-face alert. Halt or any HID input requests a session lock, and
 * a recognized face returns to Normal. Further unrecognized or unknown face reports are only
 * logged, because the base handlers do nothing.
 */
namespace Tobii.JalmeTro.Interaction.Modules.Presence.PrivacyBlur
{
    using Tobii.Tech.NETCommon.Logging;

    internal class UnknownFaceDetectedState : StateBase
    {
        public UnknownFaceDetectedState(PrivacyBlurStateManager manager) : base(manager)
        {
        }

        public override PrivacyBlurState Id => PrivacyBlurState.UnknownFaceDetected;

        public override void Start(BlurStateChangedReason? reason)
        {
            // The screen is blurred before the alert is raised.
            Manager.BlurScreen(reason);
            Manager.UnknownFaceAlert();
        }

        /// <summary>
        /// Holds no timers or other resources, so nothing needs to be cancelled on exit.
        /// </summary>
        public override void Stop() { }

        public override void Halt()
        {
            this.LogInfo("[UnknownFaceDetected]: OnHalt. Requesting to lock the session.");
            Manager.Lock();
        }

        public override void HidInput()
        {
            this.LogInfo("[UnknownFaceDetected]: Hid input detected. Requesting to lock the session.");
            Manager.Lock();
        }

        public override void FaceRecognized()
        {
            this.LogInfo("[UnknownFaceDetected]: A familiar face is recognized. Going to [Normal] state.");
            Manager.GoToState(PrivacyBlurState.Normal, BlurStateChangedReason.FaceRecognized);
        }

        public override void FaceUnrecognized()
        {
            this.LogInfo("[UnknownFaceDetected]: An unfamiliar face is recognized.");
            // The base handler is a no-op, so the state stays as it is.
            base.FaceUnrecognized();
        }

        public override void FaceUnknown()
        {
            this.LogInfo("[UnknownFaceDetected]: An unknown face is recognized.");
            base.FaceUnknown();
        }
    }
}
