using System;
using System.Windows;
using EyeXFramework;
using Tobii.GazeViewer.Common;
using Tobii.GazeViewer.TecSuiteInteraction;

namespace Tobii.GazeViewer.Startup
{
    public static class StartupEventArgsExtensions
    {
        #region Public Methods

        /// <summary>
        /// Returns the SourceContext matching the passed string array, corresponding to the arguments
        /// which might have been passed to the application process.
        /// The returned source context is derived from the following logic.
        /// 1. Input data sources, passed as the parameter '-source', will be returned using a case 
        ///    insentitive string comparison.
        /// 2. If no input data source is specified (argument '-source' is missing, or its value is '(automatic)'),
        ///    provider availabilities are evaluated in the order EyeX and TEC. If neither is available,
        ///    SourceContext.Unknown will be returned.
        /// 3. Unknown input data sources, which does not match any pre-defined source context, SourceContext.Unknown
        ///    will be returned.
        /// </summary>
        public static SourceContext ParseSelectedSourceContext(this StartupEventArgs startupEventArgs)
        {
            return ParseSelectedSourceContext(startupEventArgs.Args);
        }

        /// <summary>
        /// Returns the SourceContext matching the passed string array, corresponding to the arguments
        /// which might have been passed to the application process.
        /// The returned source context is derived from the following logic.
        /// 1. Input data sources, passed as the parameter '-source', will be returned using a case 
        ///    insentitive string comparison.
        /// 2. If no input data source is specified (argument '-source' is missing, or its value is '(automatic)'),
        ///    provider availabilities are evaluated in the order EyeX and TEC. If neither is available,
        ///    SourceContext.Unknown will be returned.
        /// 3. Unknown input data sources, which does not match any pre-defined source context, SourceContext.Unknown
        ///    will be returned.
        /// </summary>
        public static SourceContext ParseSelectedSourceContext(string[] args)
        {
            // An empty string here means no value was read after "-source".
            var selectedSource = string.Empty;
            var isSelectedSourceNext = false;

            foreach (var arg in args)
            {
                // Convert current arg to upper case.
                var value = arg.ToUpperInvariant();

                // Step 1
                if (isSelectedSourceNext)
                {
                    selectedSource = value;
                    // Only the value after the first "-source" counts; later arguments, including
                    // a repeated "-source", are never read.
                    break;
                }

                if (value.Equals("-SOURCE", StringComparison.OrdinalIgnoreCase))
                {
                    // If "-source" is the last argument, selectedSource stays empty while this
                    // flag is true, so automatic detection is skipped and the switch returns
                    // SourceContext.Unknown.
                    isSelectedSourceNext = true;
                }
            }

            // Step 2
            if (!(isSelectedSourceNext) || (selectedSource == "AUTOMATIC"))
            {
                // Automatic mode applies when "-source" is absent (including an empty argument
                // array) or its value is "automatic" in any casing, without parentheses. EyeX wins
                // over TEC when both are available.
                if (EyeXSourceContext.IsEyeXAvailable)
                {
                    return SourceContext.EyeX;
                }
                if (TecSourceContext.IsTecClientAvailable)
                {
                    return SourceContext.TecClient;
                }
                // With no provider available this returns Unknown, not Mouse; the mouse is used
                // only when named explicitly.
                return SourceContext.Unknown;
            }

            // Step 3
            switch (selectedSource)
            {
                // selectedSource was upper-cased, so "mouse", "Mouse" and "MOUSE" all match here.
                case "MOUSE": return SourceContext.Mouse;
                case "EYEX": return SourceContext.EyeX;
                case "TEC": return SourceContext.TecClient;
                default: return SourceContext.Unknown;
            }
        }

        #endregion
    }
}
