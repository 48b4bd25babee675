using System;
using System.IO;

namespace Tobii.QuavaRia.Common
{
    /// <summary>
    /// Names and places shared by the server and its clients.
    /// </summary>
    public static class PathsAndConstants
    {
        public const string TecSuiteProductName = "Tobii QuavaRia";

        /// <summary>
        /// The server program, also the name of the semaphore the server holds while it is starting; without
        /// its extension it is the server's process name.
        /// </summary>
        public const string ServerExecutable = "Tobii.QuavaRia.Server.exe";

        public const string ClientEventLog = "Tobii.QuavaRia.Client";

        public static string TecSuiteProgramFilesFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Tobii", "QuavaRia"); }
        }

        /// <summary>
        /// The client library's configuration (the service endpoints), in the application's folder beside the
        /// client assemblies.
        /// </summary>
        public static string ClientAppConfig
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tobii.QuavaRia.Client.dll.config"); }
        }
    }
}
