using System;
using System.Linq;

namespace Briteza.Bundle.Models.CommandLine
{
    public static class CommandLineArgumentsParser
    {
        /// <summary>
        /// Switches are matched by name with any leading '/' or '-' and in any case, e.g. "/silent",
        /// "-Launch", "--norollback"; other arguments are ignored.
        /// </summary>
        public static CommandLineArguments Parse(string[] args)
        {
            var switches = (args ?? Array.Empty<string>()).Select(arg => arg.TrimStart('/', '-')).ToList();

            bool Has(string name) => switches.Contains(name, StringComparer.OrdinalIgnoreCase);

            return new CommandLineArguments
            {
                Silent = Has(nameof(CommandLineArguments.Silent)),
                Launch = Has(nameof(CommandLineArguments.Launch)),
                NoRollback = Has(nameof(CommandLineArguments.NoRollback))
            };
        }
    }
}
