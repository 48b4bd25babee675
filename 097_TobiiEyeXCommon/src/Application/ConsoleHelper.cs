namespace Tobii.EyeX.Common.Application
{
    using System;
    using System.Runtime.InteropServices;
    using System.Threading;

    using Tobii.Tech.NETCommon.ClrExtensions;
    using Tobii.EyeX.Common.Extensions;
    using Interop;
    using Tobii.Tech.NETCommon.Interop;
    using Utils;

    /// <summary>
    ///     Manipulate console windows for the current application, use staticly.
    /// </summary>
    /// <example>
    ///     Open, close console windows associate with current application:
    ///     <code>
    /// ConsoleHelper.OpenConsole();
    /// // Do something with console
    /// ConsoleHelper.CloseConsole();
    /// </code>
    /// </example>
    public static class ConsoleHelper
    {
        #region "Ctrl+C handler "

        /// <summary>
        ///     The hanlder repeater.
        /// </summary>
        private static readonly DelegatePin<HandlerRoutine> _pinnedHandler;

        #endregion

        /// <summary>
        ///     Console has exited by signal, a.k.a: Ctrl+C, Ctrl+Break, Close CLI, Logoff or Shutdown.
        /// </summary>
        public static EventHandler Exit;

        /// <summary>
        ///     A delegate type to be used as the handler routine for SetConsoleCtrlHandler.
        /// </summary>
        /// <param name="CtrlType">Control type.</param>
        /// <returns>Returns true if handled.</returns>
        public delegate bool HandlerRoutine(CtrlTypes CtrlType);

        /// <summary>
        ///     Control Type In Signal.
        /// </summary>
        public enum CtrlTypes
        {
            /// <summary>
            ///     When user press Ctrl+C.
            /// </summary>
            CTRL_C_EVENT, 

            /// <summary>
            ///     When user press Ctrl+Break.
            /// </summary>
            CTRL_BREAK_EVENT, 

            /// <summary>
            ///     When user close console directly, such as click close button, or end task in Task Manager.
            /// </summary>
            CTRL_CLOSE_EVENT, 

            /// <summary>
            ///     When user logs off.
            /// </summary>
            CTRL_LOGOFF_EVENT = 5, 

            /// <summary>
            ///     When system is shutting down.
            /// </summary>
            CTRL_SHUTDOWN_EVENT
        }

        /// <summary>
        ///     Initializes static members of the <see cref="ConsoleHelper" /> class.
        ///     Static constructor to ensure the handler routine does not get garbage collected prematurely.
        /// </summary>
        static ConsoleHelper()
        {
            // Registered once per process, on first use of this class, before any console is
            // opened.
            _pinnedHandler = new DelegatePin<HandlerRoutine>(ConsoleCtrlCheck);
            SetConsoleCtrlHandler(_pinnedHandler.Delegate, true);
        }

        /// <summary>
        ///     Adds or removes an application-defined handler routine from the list of handler functions for the calling process.
        /// </summary>
        /// <param name="Handler">The handler routine.</param>
        /// <param name="Add">true to add the handler; false to remove it.</param>
        /// <returns>true if the function succeeds.</returns>
        [DllImport("Kernel32", EntryPoint = "SetConsoleCtrlHandler")]
        public static extern bool SetConsoleCtrlHandler(HandlerRoutine Handler, bool Add);

        /// <summary>
        ///     Reassigns a file pointer of the C-runtime.
        /// </summary>
        /// <param name="filename">The file name.</param>
        /// <param name="mode">The access mode.</param>
        /// <param name="stream">The stream to reassign.</param>
        /// <returns>The pointer to the reopened file.</returns>
        [DllImport("msvcrt.dll", EntryPoint = "freopen", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.SysInt)]
        public static extern IntPtr freopen(
            [In] [MarshalAs(UnmanagedType.LPStr)] string filename, 
            [In] [MarshalAs(UnmanagedType.LPStr)] string mode, 
            [In] [MarshalAs(UnmanagedType.SysInt)] IntPtr stream);

        /// <summary>
        ///     Allocates a new console for current process. Dangerous function! There must NOT have other consoles
        ///     associated with current process before calling this function.
        /// </summary>
        public static void OpenConsole()
        {
            // Open an new console
            new Kernel32().AllocConsole();

            // stdout's handle is seems to get set correctly, but we can't use the std::ofstream
            // to write to it
            Thread.Sleep(250);

            // Reopen the C-runtime's std streams to the new console
            StdIO.freopen("CONOUT$", "w", StdIO.StdOut);
        }

        /// <summary>
        ///     Detachs the console from the current process and closes the console
        ///     that was associated with the process. This function must be used if the
        ///     application was launched originally with a console
        /// </summary>
        public static void CloseConsole()
        {
            // Detaches the console whether it came from OpenConsole or from the launch.
            new Kernel32().FreeConsole();
        }

        /// <summary>
        ///     Invokes when ctrl+c pressed or has other ctrl signals that may cause the process need exit.
        /// </summary>
        /// <param name="ctrlType">Control type.</param>
        /// <returns>Returns true if handled.</returns>
        private static bool ConsoleCtrlCheck(CtrlTypes ctrlType)
        {
            switch (ctrlType)
            {
                case CtrlTypes.CTRL_C_EVENT:
                case CtrlTypes.CTRL_BREAK_EVENT:
                case CtrlTypes.CTRL_CLOSE_EVENT:
                case CtrlTypes.CTRL_LOGOFF_EVENT:
                case CtrlTypes.CTRL_SHUTDOWN_EVENT:
                    // Every listed signal is treated as an exit request; Raise is called with null
                    // sender and arguments.
                    Exit.Raise(null, null);
                    break;
            }

            // The pin is released after the first signal, so the handler must not be relied on for
            // later signals.
            _pinnedHandler.Dispose();

            // return true here right now in order to break propagation of other ctrl handlers registered:
            // that is, make process exit without info of calling stack.
            return true;
        }
    }
}
