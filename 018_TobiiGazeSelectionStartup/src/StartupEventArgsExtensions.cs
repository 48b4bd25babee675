/*
 * Chooses the gaze data source from a -source argument, matched without regard to case. Only the
 * token after the first -source counts. With no such option, or with AUTOMATIC, EyeAssist is
 * chosen when its engine and EyeX are both available, then Tec when its client assembly is loaded,
 * and otherwise Unified.
 */
using System.Windows;
using Tobii.GazeSelection.Common;
using Tobii.GazeSelection.EyeAssistInteraction;
using Tobii.GazeSelection.TecSuiteInteraction;

namespace Tobii.GazeSelection.Startup
{
    public static class StartupEventArgsExtensions
    {
        public static SourceContext ParseSelectedSourceContext(this StartupEventArgs startupEventArgs)
        {
            return ParseSelectedSourceContext(startupEventArgs.Args);
        }

        public static SourceContext ParseSelectedSourceContext(string[] args)
        {
            var selectedSource = string.Empty;
            var sourceArgumentDetected = false;
            foreach (var rawArg in args)
            {
                var arg = rawArg.ToUpperInvariant();
                if (sourceArgumentDetected)
                {
                    selectedSource = arg;
                    break;
                }
                if (arg.Equals("-SOURCE", System.StringComparison.OrdinalIgnoreCase))
                {
                    sourceArgumentDetected = true;
                }
            }

            // A trailing -source with no value leaves selectedSource empty, which is not AUTOMATIC
            // and so falls through to Unified below.
            if (!sourceArgumentDetected || selectedSource == "AUTOMATIC")
            {
                if (EyeAssistClient.IsEyeAssistEngineAvailable && EyeAssistClient.IsEyeXAvailable)
                {
                    return SourceContext.EyeAssist;
                }
                if(TecSuiteAssemblyInfo.IsTecClientAssemblyLoaded)
                {
                    return SourceContext.Tec;
                }
                return SourceContext.Unified;
            }

            switch (selectedSource)
            {
                case "EYEX":
                    return SourceContext.EyeAssist;
                case "TEC":
                    return SourceContext.Tec;
                // Any other value, such as EYEXX, also yields Unified.
                default:
                    return SourceContext.Unified;
            }
        }
    }
}
