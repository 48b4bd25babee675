namespace ZalreRia.EyeAssist.Client.Applet
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using Server;
    using SharedComponents.Logging;

    /// <summary>
    /// One of the suite's programs, installed beside this library.
    /// </summary>
    public interface IApplet
    {
        /// <summary>
        /// The folder the program is installed in.
        /// </summary>
        string DirectoryLocation { get; }

        bool IsInstalled { get; }
    }

    /// <summary>
    /// Starts one of the suite's programs with a command line.
    /// </summary>
    public abstract class ApplicationLauncher : IApplet
    {
        private readonly ExecutableApplication _application;
        private readonly ILog _log;

        protected ApplicationLauncher(ExecutableApplication application, ILog log)
        {
            _application = application;
            _log = log;
        }

        public string ExecutablePath
        {
            get { return ExecutableUtilities.GetExecutablePath(_application); }
        }

        public string DirectoryLocation
        {
            get { return Path.GetDirectoryName(ExecutablePath); }
        }

        public bool IsInstalled
        {
            get { return File.Exists(ExecutablePath); }
        }

        /// <summary>
        /// False when the program is not installed or does not start.
        /// </summary>
        protected bool Start(string arguments)
        {
            if (!IsInstalled)
            {
                Warn(_application + " is not installed at " + ExecutablePath + ".");
                return false;
            }

            try
            {
                Process.Start(new ProcessStartInfo(ExecutablePath, arguments) { UseShellExecute = false, WorkingDirectory = DirectoryLocation });
                return true;
            }
            catch (Exception exception)
            {
                Warn("Could not start " + ExecutablePath + " " + arguments + ": " + exception.Message);
                return false;
            }
        }

        private void Warn(string message)
        {
            if (_log != null)
            {
                _log.Warn(message);
            }
            else
            {
                Log.Warn(message);
            }
        }
    }
}
