using System;
using Tobii.Tech.NETCommon.Input.EventArguments;

namespace Tobii.Tech.NETCommon.Input.Keyboard
{
    /// <summary>
    /// A keyboard that reports key presses and releases while registered.
    /// </summary>
    public interface IKeyboard
    {
        event EventHandler<KeyEventArgs> KeyDown;
        event EventHandler<KeyEventArgs> KeyUp;

        bool IsRegistered { get; }

        void Register();

        void Unregister();

        /// <summary>
        /// Replaces the profile that decides which keys are swallowed.
        /// </summary>
        void SetRootInputAcquisitionProfile(IInputAcquisitionProfile newRootProfile);
    }
}
