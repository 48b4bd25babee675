/*
 * Contract for a ranked component with needed paths that competes per string parameter:
 * pre-evaluate, evaluate with an error out, activate, deactivate, and report re-evaluation.
 */
namespace Tobii.EyeX.Framework.States.Components
{
    public interface ICompetingStateComponent : IDependingStateComponent, IRankedStateComponent
    {
        bool PreEvaluateEligibility(string param);

        bool EvaluateEligibility(string param, out IStateComponentEvaluationError customError);

        bool Activate(string param);

        bool DeActivate(string param);

        bool IsActive { get; }

        bool NeedsReEvaluation(string param);
    }
}
