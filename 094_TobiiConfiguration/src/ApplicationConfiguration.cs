using System;
using System.Linq;
using Tobii.Configuration.Common.EyeTrackerConnection;
using Tobii.Configuration.Contract;

namespace Tobii.Configuration
{
    /// <summary>
    /// What the command line asks for: the flow (-C calibrate, -N new profile, -S display setup,
    /// -P eye positioning, -G guest calibration, -Q quick calibration, -R resolve the
    /// configuration; with no switch the configuration is resolved) and, optionally, the url of
    /// the eye tracker the flow must run on.
    /// </summary>
    public class ApplicationConfiguration
    {
        public ApplicationConfiguration(FlowType flowType, EyeTrackerUrl eyeTrackerUrl)
        {
            FlowType = flowType;
            EyeTrackerUrl = eyeTrackerUrl;
        }

        public FlowType FlowType { get; }

        /// <summary>
        /// Null when no url was given; any eye tracker is then accepted.
        /// </summary>
        public EyeTrackerUrl EyeTrackerUrl { get; }

        /// <summary>
        /// False for switches this program has no flow for (such as -E and -F) and for an
        /// argument that is neither a switch nor an absolute url.
        /// </summary>
        public static bool TryParse(string[] args, out ApplicationConfiguration configuration)
        {
            configuration = null;
            args = args ?? new string[0];

            var switches = args.Where(a => a.StartsWith("-", StringComparison.Ordinal)).ToArray();
            if (!FlowTypeResolver.TryGetFlowTypeFromStartupArgs(switches, out var flowType) && switches.Any())
            {
                return false;
            }

            EyeTrackerUrl eyeTrackerUrl = null;
            foreach (var argument in args.Except(switches))
            {
                if (!Uri.TryCreate(argument, UriKind.Absolute, out _))
                {
                    return false;
                }
                eyeTrackerUrl = new EyeTrackerUrl(argument);
            }

            configuration = new ApplicationConfiguration(flowType, eyeTrackerUrl);
            return true;
        }
    }
}
