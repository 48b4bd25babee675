/*
 * Result of resolving one path: the evaluated path, a status, and per-component evaluation
 * results.
 */
using System.Collections.Generic;

namespace Tobii.EyeX.Framework.States.Components
{
    public interface IStateComponentResolveResult
    {
        PropertyPath EvaluatedPath { get; }
        StateComponentResolveStatus Status { get; }

        IEnumerable<IStateComponentEvaluationResult> ComponentEvaluationResults { get; }
    }
}
