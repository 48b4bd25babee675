namespace Tobii.GazeSelection.Common.LowLevelHooks
{
    using System;
    using System.Windows.Input;
    using ZalreRia.SharedComponents.Utilities;
    using ZalreRia.SharedComponents.Utilities.Mouse;

    /// <summary>
    /// The mouse and keyboard input the program watches, from the system's hooks or from the
    /// engine that hooks them.
    /// </summary>
    public interface ILowLevelHooksWrapper
    {
        event EventHandler<LowLevelMouseEventArgs> MouseMoved;

        /// <summary>
        /// The user moves the physical mouse (gaze gives way to it) or stops.
        /// </summary>
        event EventHandler<MouseMovementEventArgs> MouseOverrideActiveChanged;

        /// <summary>
        /// While disabled, no event is raised.
        /// </summary>
        void EnableHookNotifications(bool enable);

        void RegisterKeyEventHandler(Key key, KeyMessage keyMessage, EventHandler<LowLevelKeyboardEventArgs> eventHandler);

        void UnregisterKeyEventHandler(Key key, KeyMessage keyMessage, EventHandler<LowLevelKeyboardEventArgs> eventHandler);
    }

    /// <summary>
    /// Decides about mouse clicks that hooks able to consume clicks report.
    /// </summary>
    public interface IMouseHookClickConsumeCurator
    {
    }
}
