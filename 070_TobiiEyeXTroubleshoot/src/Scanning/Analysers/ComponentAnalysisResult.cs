/*
 * Holds the outcome of one component analysis: the component, whether it passed, and any further
 * analysers it requests. That list is null when the caller passes none.
 */
using System.Collections.Generic;
using Tobii.EyeX.Troubleshoot.Scanning.Analysers.Interfaces;
using Tobii.EyeX.Troubleshoot.Scanning.Helpers;

namespace Tobii.EyeX.Troubleshoot.Scanning.Analysers
{
    public class ComponentAnalysisResult
    {
        public ComponentAnalysisResult(ComponentId componentId, bool passed, List<IComponentAnalyser> requestedAnalysis = null)
        {
            RequestedAnalysis = requestedAnalysis;
            ComponentId = componentId;
            Passed = passed;
        }
        public bool Passed { get; private set; }
        public ComponentId ComponentId { get; private set; }

        public List<IComponentAnalyser> RequestedAnalysis { get; private set; }
    }
}
