/*
 * Declares the settings application's command-line switches. The Option attributes let the
 * CommandLine library fill each property from an argument. Flags stay false and text values stay
 * empty when their argument is absent.
 */
using CommandLine;

namespace ZalreRia.WindowsControl.Settings
{
    internal class CommandLineOptions
    {
        [Option('x', "exit", DefaultValue = false, Required = false, HelpText = "Shutdown the settings application.")]
        public bool Shutdown { get; set; }

        [Option('h', "hide", DefaultValue = false, Required = false, HelpText = "Hide the settings application.")]
        public bool Hide { get; set; }

        [Option('l', "launch", DefaultValue = "", Required = false, HelpText = "Launch specific settings page.")]
        public string Launch { get; set; }

        /// <summary>
        /// This option has only a long name, so it is given as --startwindowscontrolonexit with no
        /// single-letter form.
        /// </summary>
        [Option("startwindowscontrolonexit", DefaultValue = false, Required = false, HelpText = "Will force settings to start Windows Control upon exit.")]
        public bool StartWindowsControlOnExit { get; set; }

        [Option("gotostartenabled", DefaultValue = false, Required = false, HelpText = "Enable navigation back to the start page.")]
        public bool IsGoToStartEnabled { get; set; }
        
        [Option("lang", DefaultValue = "", Required = false, HelpText = "Set the language of the application.")]
        public string Language { get; set; }
    }
}
