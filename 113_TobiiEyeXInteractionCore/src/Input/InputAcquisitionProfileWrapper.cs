/*
 * Wraps an `InputAcquisitionProfile` that has hotkeys switched on from construction. The wrapper
 * exposes the profile through the interface type and forwards key acquisition and release calls to
 * it unchanged.
 */
using Tobii.Tech.NETCommon.Input;
using Tobii.Tech.NETCommon.Input.BackparsingEngine;
using Tobii.Tech.NETCommon.Input.BackparsingEngine.Acquisition;
using Tobii.Tech.NETCommon.Interop;


namespace Tobii.EyeX.Interaction.Core.Input
{
    /// <summary>
    ///     Provides default standard hotkeys (through
    ///     <see cref="InputAcquisitionProfile" />
    ///     )
    /// </summary>
    public sealed class InputAcquisitionProfileWrapper: IInputAcquisitionProfileWrapper
    {
        private readonly InputAcquisitionProfile _inputAcquisitionProfile;

        /// <summary>
        ///     The <see cref="IInputAcquisitionProfile" />
        /// </summary>
        public IInputAcquisitionProfile InputAcquisitionProfile => _inputAcquisitionProfile;
    
        public InputAcquisitionProfileWrapper(HotKeyManager hotKeyManager, User32Facade user32 ) {
            // The profile gets `HotkeysEnabled = true` when it is built, and nothing in this class
            // changes that flag later.
            _inputAcquisitionProfile = new InputAcquisitionProfile(hotKeyManager, user32 ) {HotkeysEnabled = true};
        }

        /// <summary>
        /// Passes the trigger straight through to the wrapped profile. Whatever checks apply to
        /// that trigger happen inside the profile.
        /// </summary>
        public void AcquireKeyFrom(KeyInputTriggerBase trigger) {
            _inputAcquisitionProfile.AcquireKeyFrom(trigger);
        }

        public void UnacquireKeyFrom(KeyInputTriggerBase trigger) {
            _inputAcquisitionProfile.UnacquireKeyFrom(trigger);
        }
    }
}
