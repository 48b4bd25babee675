/*
 * Maps configuration flows to short command-line switches and back, so a caller can build the
 * switch for a flow and a started program can read its flow from its arguments. Flows with no
 * entry here, such as ImprovedCalibration and RefineCalibration, have no switch.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tobii.Configuration.Contract
{
    public static class FlowTypeResolver
    {
        private static readonly Dictionary<FlowType, string> FlowTypeToStartUpArgumentMapping =
            new Dictionary<FlowType, string>
            {
                {FlowType.Calibrate, "-C"},
                {FlowType.CreateNewProfile, "-N"},
                {FlowType.EyePosition, "-P"},
                {FlowType.GuestCalibration, "-G"},
                {FlowType.QuickCalibration, "-Q"},
                {FlowType.ResolveConfiguration, "-R"},
                {FlowType.SetupDisplay, "-S"},
            };

        public static string GetStartupArgumentForFlowType(FlowType flowType)
        {
            // The indexer throws KeyNotFoundException for ImprovedCalibration or
            // RefineCalibration, since neither has an entry.
            return FlowTypeToStartUpArgumentMapping[flowType];
        }

        public static bool TryGetFlowTypeFromStartupArgs(string[] startUpArgs, out FlowType flowType)
        {
            // ResolveConfiguration is the out value whenever false is returned.
            flowType = FlowType.ResolveConfiguration;
            if (startUpArgs == null || startUpArgs.Length == 0)
            {
                return false;
            }

            foreach (var flowTypeKeyValuePair in FlowTypeToStartUpArgumentMapping)
            {
                // The comparison is exact and case-sensitive, so "-c" does not match "-C"; a null
                // element throws NullReferenceException. Only one flow is returned even if several
                // switches appear.
                if (startUpArgs.Any(a => a.Equals(flowTypeKeyValuePair.Value)))
                {
                    flowType = flowTypeKeyValuePair.Key;
                    return true;
                }
            }

            return false;
        }
    }
}
