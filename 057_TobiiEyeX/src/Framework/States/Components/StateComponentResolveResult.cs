/*
 * Mutable records for component resolution: a per-path result that collects evaluation results, an
 * evaluation result whose fields only this assembly can set, and a public error wrapper anyone can
 * fill.
 */
using System.Collections.Generic;

namespace Tobii.EyeX.Framework.States.Components
{
    internal class StateComponentResolveResult : IStateComponentResolveResult
    {
        private readonly List<IStateComponentEvaluationResult> _componentEvaluationResults = new List<IStateComponentEvaluationResult>();

        public StateComponentResolveResult(PropertyPath evaluatedPath)
        {
            EvaluatedPath = evaluatedPath;
            // Status stays Unknown until code in this assembly sets it through the internal
            // setter.
            Status = StateComponentResolveStatus.Unknown;
        }

        public PropertyPath EvaluatedPath { get; private set; }
        public StateComponentResolveStatus Status { get; internal set; }

        public void AddEvaluationResult(IStateComponentEvaluationResult result)
        {
            _componentEvaluationResults.Add(result);
        }

        /// <summary>
        /// Explicit implementation returns the live list, so callers holding it also see results
        /// added afterwards.
        /// </summary>
        IEnumerable<IStateComponentEvaluationResult> IStateComponentResolveResult.ComponentEvaluationResults
        {
            get { return _componentEvaluationResults; }
        }
    }

    internal class StateComponentEvaluationResult : IStateComponentEvaluationResult
    {
        public ICompetingStateComponent Component { get; internal set; }
        public bool Success { get; internal set; }
        public IStateComponentEvaluationError Error { get; internal set; }
    }

    public class StateComponentEvaluationError : IStateComponentEvaluationError
    {
        public object Error { get; set; }
    }
}
