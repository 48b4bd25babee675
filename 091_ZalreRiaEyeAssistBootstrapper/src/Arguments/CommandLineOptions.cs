using CommandLine;

namespace ZalreRia.EyeAssist.Bootstrapper.Arguments
{
    /// <summary>
    /// Options of the installer's command line; every option is optional.
    /// </summary>
    public class CommandLineOptions
    {
        [Option('s', "silent", DefaultValue = false, Required = false, HelpText = "Install without showing any pages; messages are written to the console.")]
        public bool Silent { get; set; }

        [Option("nostart", DefaultValue = false, Required = false, HelpText = "Do not start the service or the configuration guide after the installation.")]
        public bool NoStart { get; set; }

        [Option("noupdatenotifier", DefaultValue = false, Required = false, HelpText = "Do not install the Update Notifier.")]
        public bool NoUpdateNotifier { get; set; }

        /// <summary>
        /// -1 when no console process is given.
        /// </summary>
        [Option("consoleprocessid", DefaultValue = -1, Required = false, HelpText = "Id of the process whose console messages are written to.")]
        public int ConsoleProcessId { get; set; }
    }
}
