namespace Tobii.GazeSelection.Common.InputArgument
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Base of the command-line option sets: options are matched without regard to case, and an
    /// option's value is the argument right after it.
    /// </summary>
    public abstract class InputArgumentsParser
    {
        protected static bool ArgumentsContain(IEnumerable<string> args, ICollection<string> options)
        {
            return options.Any(option => args.Contains(option, StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The argument after the first matching option, or an empty string when the option is
        /// absent or is the last argument.
        /// </summary>
        protected static string GetArgumentValue(IEnumerable<string> args, ICollection<string> options)
        {
            var optionFound = false;
            foreach (var arg in args)
            {
                if (optionFound)
                {
                    return arg;
                }

                optionFound = options.Any(option => option.Equals(arg, StringComparison.OrdinalIgnoreCase));
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// Options every gaze-selection program takes.
    /// </summary>
    public static class GlobalCommandLineOptions
    {
        /// <summary>
        /// The user interface language, e.g. "-lang sv-SE".
        /// </summary>
        public static readonly string[] LanguageOptions = { "-l", "-lang", "--lang" };
    }
}
