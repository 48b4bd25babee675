/*
 * Supplies a smoothing weight that stays at the value given to the constructor; fixation events,
 * restarts and new parameters have no effect.
 */
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Interaction.Foundation.Filters
{
    public class ConstantAlphaAlgorithm : IExponentialAlphaAlgorithm
    {
        private readonly double _alpha;

        public ConstantAlphaAlgorithm(double alpha)
        {
            _alpha = alpha;
        }

        public double CalculateAlpha()
        {
            return _alpha;
        }

        /// <summary>
        /// Fixation events are ignored, so alpha never varies.
        /// </summary>
        public void AddFixation(FixationDataEventType eventType)
        {
        }

        public void Restart()
        {
        }

        public void SetParameters(ExponentialSmoothingFilterParams parameter)
        {
        }
    }
}
