/*
 * Wraps an evaluation error as an untyped object, so any payload fits.
 */
namespace Tobii.EyeX.Framework.States.Components
{
    public interface IStateComponentEvaluationError
    {
        object Error { get; }
    }
}
