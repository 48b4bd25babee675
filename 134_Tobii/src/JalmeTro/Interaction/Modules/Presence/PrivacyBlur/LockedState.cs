/*
 * Holds the state while the session is locked: entry removes the blur at once, and only a session
 * unlock leads back to Normal, since every other event falls through to the base no-ops.
 */
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.JalmeTro.Interaction.Modules.Presence.PrivacyBlur
{
    internal class LockedState : StateBase
    {
        public LockedState(PrivacyBlurStateManager manager)
            : base(manager)
        {
        }

        public override PrivacyBlurState Id => PrivacyBlurState.Locked;

        public override void Start(BlurStateChangedReason? reason)
        {
            // A fast unblur is used here, where Normal and Snoozed use the smooth variant.
            Manager.UnBlurFast(reason);
        }

        public override void Stop() { }

        public override void Halt() { }

        public override void SessionUnlocked()
        {
            this.LogInfo("[Locked]: Session unlocked. Going to [Normal] state");
            Manager.GoToState(PrivacyBlurState.Normal, BlurStateChangedReason.SessionUnlocked);
        }
    }
}
