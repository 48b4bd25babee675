namespace Tobii.Tech.NETCommon.Hooks
{
    using System;

    /// <summary>
    ///     Responsible for hooking an event and sending the data to a registered sink.
    /// </summary>
    /// <typeparam name="T">The sink type to call in the event of hook callback.</typeparam>
    public interface IHookSource<out T> : IDisposable
    {
        /// <summary>
        ///     Gets or sets a value indicating whether this instance is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        bool IsEnabled { get; set; }

        /// <summary>
        ///     Registers the specified installation hook with this instance.
        /// </summary>
        /// <param name="hookType">
        ///     The hook type to install, see <see cref="Win32HookType" />. Might not
        ///     be supported by the underlying <see cref="IHookSource{T}" />.
        /// </param>
        /// <param name="sink">The sink object to call <see cref="IHookSink{T}.OnDataReceived" /> on.</param>
        void Register(int hookType, IHookSink<T> sink);

        /// <summary>
        ///     Unregister this instance.
        /// </summary>
        void Unregister();
    }

    /// <summary>
    ///     Describes the available hook types.
    /// </summary>
    public enum Win32HookType
    {
        /// <summary>
        ///     A native WindowsHook.Installs a hook procedure that monitors messages generated as a result of an input event in a
        ///     dialog box, message box, menu, or scroll bar.
        /// </summary>
        MessageFilter = -1, 

        /// <summary>
        ///     A native WindowsHook.Records input messages posted to the system message queue.
        /// </summary>
        JournalRecord = 0, 

        /// <summary>
        ///     A native WindowsHook.Posts messages previously recorded by a <see cref="Win32HookType.JournalRecord" /> hook
        ///     procedure.
        /// </summary>
        JournalPlayback = 1, 

        /// <summary>
        ///     A native WindowsHook.Monitors keystroke messages.
        /// </summary>
        Keyboard = 2, 

        /// <summary>
        ///     A native WindowsHook.Installs a hook procedure that monitors messages before the system sends them to the
        ///     destination window procedure.
        /// </summary>
        GetMessage = 3, 

        /// <summary>
        ///     A native WindowsHook.Installs a hook procedure that monitors messages after they have been processed by the
        ///     destination window procedure.
        /// </summary>
        CallWndProc = 4, 

        /// <summary>
        ///     A native WindowsHook.Installs a hook procedure that receives notifications useful to a CBT application.
        /// </summary>
        Cbt = 5, 

        /// <summary>
        ///     A native WindowsHook.Monitors messages about events that affect the system message box component or scroll bar.
        /// </summary>
        SysMsgFilter = 6, 

        /// <summary>
        ///     A native WindowsHook.Monitors mouse messages.
        /// </summary>
        Mouse = 7, 

        /// <summary>
        ///     A native WindowsHook.Not available. Reserved for future use.
        /// </summary>
        Hardware = 8, 

        /// <summary>
        ///     A native WindowsHook.Installs a hook procedure useful for debugging other hook procedures.
        /// </summary>
        Debug = 9, 

        /// <summary>
        ///     A native WindowsHook.Receives notifications useful to shell applications.
        /// </summary>
        Shell = 10, 

        /// <summary>
        ///     A native WindowsHook.Installs a hook procedure that will be called when the application's foreground thread is about
        ///     to become idle.
        /// </summary>
        ForegroundIdle = 11, 

        /// <summary>
        ///     A native WindowsHook.Installs a hook procedure that monitors messages after they have been processed by the
        ///     destination window procedure (specifically the return result).
        /// </summary>
        CallWndProcRet = 12, 

        /// <summary>
        ///     A native WindowsHook.Installs a hook procedure that monitors low-level keyboard input events.
        /// </summary>
        KeyboardLowLevel = 13, 

        /// <summary>
        ///     A native WindowsHook.Installs a hook procedure that monitors low-level mouse input events.
        /// </summary>
        MouseLowLevel = 14
    }
}
