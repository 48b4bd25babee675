using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Interaction.Foundation.Filters
{
    /// <summary>
    /// Chooses the smoothing factor of an exponential filter from the fixation events it is told of.
    /// </summary>
    public interface IExponentialAlphaAlgorithm
    {
        double CalculateAlpha();

        void AddFixation(FixationDataEventType eventType);

        void Restart();

        void SetParameters(ExponentialSmoothingFilterParams parameter);
    }
}
