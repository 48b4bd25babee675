using System;

namespace Tobii.Tech.NETCommon.Input.Joystick
{
    /// <summary>
    /// A joystick that reports that it was used while registered.
    /// </summary>
    public interface IJoystick
    {
        event EventHandler JoystickRawInput;

        bool IsRegistered { get; }

        void Register();

        void Unregister();
    }
}
