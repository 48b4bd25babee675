using System;
using Tobii.Tech.NETCommon.Input.EventArguments;

namespace Tobii.Tech.NETCommon.Input.Mouse
{
    /// <summary>
    /// A mouse that reports moves, buttons and the wheel while registered.
    /// </summary>
    public interface IMouse
    {
        event EventHandler<MouseMoveEventArgs> MouseMove;
        event EventHandler<MouseButtonEventArgs> MouseDown;
        event EventHandler<MouseButtonEventArgs> MouseUp;
        event EventHandler<MouseButtonEventArgs> MouseDoubleClick;
        event EventHandler<MouseWheelEventArgs> MouseWheel;

        bool IsRegistered { get; }

        void Register();

        void Unregister();
    }
}
