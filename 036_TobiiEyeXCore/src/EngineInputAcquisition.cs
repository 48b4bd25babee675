using System.ComponentModel.Composition;
using Tobii.Tech.NETCommon.Input;
using Tobii.Tech.NETCommon.Input.BackparsingEngine.Acquisition;
using Tobii.Tech.NETCommon.Input.Keyboard;
using Tobii.Tech.NETCommon.Interop;

namespace Tobii.EyeX.Core
{ 
    /// <summary>
    /// Implements acquisition logic for the Engine that will observe key buttons etc globally.
    /// </summary>
    [Export(typeof(IEngineInputAcquisition))]
    public class EngineInputAcquisition : InputAcquisitionProfile, IEngineInputAcquisition
    {
        /// <summary>
        /// Holds at most one resolver; it stays null until one is registered, and the base answer
        /// is used until then.
        /// </summary>
        private IButtonAcquiredResolver _buttonAcquiredResolver;

        /// <summary>
        /// Constructs an instance of EngineInputAcquisition.
        /// </summary>
        /// <param name="hotKeyManager">Manages system-wide hot keys.</param>
        /// <param name="user32">Facade for User32 API.</param>
        [ImportingConstructor]
        public EngineInputAcquisition(HotKeyManager hotKeyManager, User32Facade user32)
            : base(hotKeyManager, user32)
        {
        }

        /// <summary>
        /// Is the specified button acquired?
        /// </summary>
        /// <param name="keyData">KeyData with the VirtualKey and Modifier being checked.</param>
        /// <returns>Whether the button is acquired or not.</returns>
        public override bool IsButtonAcquired(KeyData keyData)
        {
            // Button acquired by the standard input acquisition?
            var isAcquired = base.IsButtonAcquired(keyData);
            // With no resolver, the answer from the base acquisition profile stands unchanged.
            if (_buttonAcquiredResolver == null)
            {
                return isAcquired;
            }

            // Let the resolver do the final call.
            return _buttonAcquiredResolver.AcquireButton(keyData, isAcquired);
        }

        /// <summary>
        /// Registering replaces any previous resolver, and passing null restores the base
        /// behaviour.
        /// </summary>
        public void RegisterButtonAcquiredResolver(IButtonAcquiredResolver buttonAcquiredResolver)
        {
            _buttonAcquiredResolver = buttonAcquiredResolver;
        }
    }
}
