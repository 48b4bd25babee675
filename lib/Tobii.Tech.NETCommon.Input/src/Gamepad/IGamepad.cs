using System;

namespace Tobii.Tech.NETCommon.Input.Gamepad
{
    /// <summary>
    /// A gamepad that reports that it was used while registered.
    /// </summary>
    public interface IGamepad
    {
        event EventHandler GamepadRawInput;

        bool IsRegistered { get; }

        void Register();

        void Unregister();
    }
}
