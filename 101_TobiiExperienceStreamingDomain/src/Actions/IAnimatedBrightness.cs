/*
 * Supplies brightness values to IDimmableScreen.AnimateBrightness, with a flag saying whether
 * evaluation should continue.
 */
namespace Tobii.Experience.Streaming.Domain.Actions
{
    public interface IAnimatedBrightness
    {
        bool ShouldEvaluate { get; }
        double ComputeValue();
    }
}
