/*
 * Defines the base of every privacy-blur state: each holds the state manager and must supply its
 * Id, Start, Stop and Halt. Start receives an optional reason for the change. All event handlers
 * default to no-ops, so a state overrides only the events it reacts to and ignores the rest.
 */
using System;

namespace Tobii.JalmeTro.Interaction.Modules.Presence.PrivacyBlur
{
    internal abstract class StateBase
    {
        public abstract PrivacyBlurState Id { get; }

        public abstract void Start(BlurStateChangedReason? reason);
        public abstract void Stop();
        public abstract void Halt();

        protected StateBase(PrivacyBlurStateManager manager)
        {
            Manager = manager;
        }

        protected PrivacyBlurStateManager Manager { get; set; }

        public virtual void SessionUnlocked() { }
        public virtual void DetectedPresence(
            BlurStateChangedReason reason = BlurStateChangedReason.DetectedPresence) { }
        public virtual void DetectedAbsence(
            TimeSpan blurTimeout, BlurStateChangedReason reason = BlurStateChangedReason.DetectedAbsence) { }
        public virtual void HidInput() { }
        public virtual void IncreaseSnoozeTime() { }
        public virtual void FaceRecognized() { }
        public virtual void FaceUnrecognized() { }
        public virtual void FaceUnknown() { }
    }
}
