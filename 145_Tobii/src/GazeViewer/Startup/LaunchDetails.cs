/*
 * Turns command-line arguments into launch settings: a gaze source context and an optional
 * language string. Option names are matched case-insensitively against whole arguments, and an
 * option's value is the argument right after it. When "-source" is missing, or its value is
 * "automatic" in any letter case, Parse probes which device clients are available in a fixed order
 * of preference. Otherwise it maps the given value by name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Tobii.GazeViewer.Common;

namespace Tobii.GazeViewer.Startup
{
    public abstract class InputArgumentsParser
    {
        /// <summary>
        /// True when any option equals a whole argument, ignoring case: "-LANG" matches "-lang",
        /// but "-lang=en" does not.
        /// </summary>
        protected static bool ArgumentsContain(IEnumerable<string> args, ICollection<string> options)
        {
            return options.Any(o => args.Contains(o, StringComparer.OrdinalIgnoreCase));
        }
        /// <summary>
        /// Returns the argument after the first one that matches an option, or empty when nothing
        /// matches or the match is the last argument. For example, {"-l", "sv"} gives "sv".
        /// </summary>
        protected static string GetArgumentValue(IEnumerable<string> args, ICollection<string> options)
        {
            var keyFound = false;
            var argumentValue = string.Empty;
            foreach (var arg in args)
            {
                if (keyFound)
                {
                    argumentValue = arg;
                    break;
                }
                keyFound = options.Any(a => a.Equals(arg, StringComparison.OrdinalIgnoreCase));
            }
            return argumentValue;
        }
    }

    public class LaunchDetails : InputArgumentsParser
    {
        public static LaunchDetails Parse(string[] args)
        {
            var launchDetails = new LaunchDetails();
            // isAutomatic is true only when "-source" is absent, so leaving the option out selects
            // detection.
            launchDetails.SourceContext = ParseSelectedSourceContext(args, !ArgumentsContain(args, SourceContextArgs));

            // Language stays null when no language option is given, and becomes empty when the
            // option is the last argument.
            if (ArgumentsContain(args, LanguageArgs))
            {
                launchDetails.Language = GetArgumentValue(args, LanguageArgs);
            }

            return launchDetails;
        }

        private static readonly string[] SourceContextArgs = {"-source"};
        
        public SourceContext SourceContext { get; private set; }

        public static SourceContext ParseSelectedSourceContext(string[] args, bool isAutomatic)
        {
            // Upper-casing with the invariant culture lets "eyex" or "Mouse" reach the switch
            // cases whatever the current culture is.
            var selectedSourceContext = GetArgumentValue(args, SourceContextArgs).ToUpper(CultureInfo.InvariantCulture);

            if (isAutomatic || selectedSourceContext == "AUTOMATIC")
            {
                if (Tobii.GazeViewer.TecSuiteInteraction.TecSourceContext.IsTecClientAvailable &&
                    Tobii.GazeViewer.TecSuiteInteraction.TecSourceContext.LoadedTecClientVersion >
                    new Version(2, 6, 1, 0))
                {
                    return SourceContext.Tec;
                }

                if (EyeXFramework.EyeXSourceContext.IsEyeXAvailable)
                {
                    return SourceContext.EyeX;
                }

                if (Tobii.GazeViewer.TecSuiteInteraction.TecSourceContext.IsTecClientAvailable)
                {
                    return SourceContext.Tec;
                }

                return SourceContext.NoDevice;
            }

            switch (selectedSourceContext)
            {
                case "MOUSE":
                    return SourceContext.Mouse;
                case "EYEX":
                    return SourceContext.EyeX;
                case "TEC":
                    return SourceContext.Tec;
                // Unknown values fall through to NoDevice. So does "-source" as the last argument,
                // because its value is then empty.
                default:
                    return SourceContext.NoDevice;
            }
        }
        
        private static readonly string[] LanguageArgs = {"-l", "-lang"};
        
        public string Language { get; private set; }
    }
}
