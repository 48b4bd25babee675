/*
 * Holds the two optional command-line switches read by the CommandLine library: a page to launch
 * at start and a language, both empty by default.
 */
namespace ZalreRia.WindowsControl.ConfigurationGuide
{
  using CommandLine;

  internal class CommandLineOptions
  {
    [Option('l', "launch", HelpText = "Launch the specific page. Should only be used for testing purposes.", DefaultValue = "", Required = false)]
    public string Launch { get; set; }

    [Option("lang", HelpText = "Set the language of the application.", DefaultValue = "", Required = false)]
    public string Language { get; set; }
  }
}
