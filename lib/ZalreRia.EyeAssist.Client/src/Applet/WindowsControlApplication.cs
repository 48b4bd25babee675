namespace ZalreRia.EyeAssist.Client.Applet
{
    using System;
    using System.Diagnostics;
    using System.Threading;
    using Server;

    /// <summary>
    /// Windows Control, the gaze-controlled taskbar program. It runs once per session; a second start
    /// hands its command line to the running one.
    /// </summary>
    public class WindowsControlApplication : ApplicationLauncher
    {
        /// <summary>
        /// The name Windows Control's single-instance mutex starts with; the session id follows.
        /// </summary>
        private const string SingleInstanceId = "4B794FF5-B19A-4F67-A24C-BA030600933D";

        public WindowsControlApplication()
            : this(null)
        {
        }

        public WindowsControlApplication(ILog log)
            : base(ExecutableApplication.WindowsControlApplication, log)
        {
        }

        public bool IsRunning
        {
            get
            {
                Mutex mutex;
                try
                {
                    if (!Mutex.TryOpenExisting("Global\\" + SingleInstanceId + "_" + Process.GetCurrentProcess().SessionId, out mutex))
                    {
                        return false;
                    }
                }
                catch (Exception)
                {
                    // Held by another user's program: not this session's Windows Control.
                    return false;
                }

                mutex.Dispose();
                return true;
            }
        }

        public bool Launch()
        {
            return Start(string.Empty);
        }

        /// <summary>
        /// Asks the running Windows Control to exit.
        /// </summary>
        public void Shutdown()
        {
            if (IsRunning)
            {
                Start("-shutdown");
            }
        }
    }
}
