namespace ZalreRia.EyeAssist.Client.Server
{
    using System;
    using System.Diagnostics;
    using System.IO;

    /// <summary>
    /// Starts the EyeAssist server program. A second server started while one runs finds the endpoint
    /// taken and exits, so starting is safe when the server may already run.
    /// </summary>
    public class ServerStartup
    {
        private readonly ILog _log;
        private string _arguments = string.Empty;

        public ServerStartup(ILog log)
        {
            _log = log;
        }

        /// <summary>
        /// Starts the server with the given command line; false when it is not installed or does not
        /// start. The arguments are kept for <see cref="RestartServerProcess"/>.
        /// </summary>
        public bool StartServerProcess(string arguments)
        {
            _arguments = arguments ?? string.Empty;
            return RestartServerProcess();
        }

        /// <summary>
        /// Starts the server again with the arguments it was last started with.
        /// </summary>
        public bool RestartServerProcess()
        {
            var path = ExecutableUtilities.GetExecutablePath(ExecutableApplication.EyeAssistServer);
            if (!File.Exists(path))
            {
                _log.Warn("The EyeAssist server is not installed at " + path + ".");
                return false;
            }

            try
            {
                _log.Info("Starting the EyeAssist server: " + path + " " + _arguments);
                Process.Start(new ProcessStartInfo(path, _arguments) { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(path) });
                return true;
            }
            catch (Exception exception)
            {
                _log.Error("Could not start the EyeAssist server.", exception);
                return false;
            }
        }
    }
}
