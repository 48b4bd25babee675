/*
 * Outcome of evaluating one competing component: the component, a success flag and its error.
 */
namespace Tobii.EyeX.Framework.States.Components
{
    public interface IStateComponentEvaluationResult
    {
        ICompetingStateComponent Component { get; }

        bool Success { get; }

        IStateComponentEvaluationError Error { get; }
    }
}
