/*
 * Supplies a smoothing weight that falls while gaze is fixating and jumps back to its maximum
 * otherwise. A filter using it follows gaze closely between fixations and steadies it during them.
 * Fixation events set a flag that each CalculateAlpha call reads, and Restart clears that flag.
 */
using Tobii.Interaction.Framework;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Foundation.Filters
{
    public class AddaptiveAlphaAlgorithm : IExponentialAlphaAlgorithm
    {
        public const double DefaultAlpha = 0.4;

        private ExponentialSmoothingFilterParams _parameters;
        private bool _gazeIsFixating;
        private double _alpha;

        public AddaptiveAlphaAlgorithm(ExponentialSmoothingFilterParams parameters)
        {
            _parameters = parameters;
        }

        public double CalculateAlpha()
        {
            if (_gazeIsFixating)
            {
                // Each call during a fixation shrinks alpha by a fixed fraction. With MaxExp 0.4
                // and speed 0.2 it goes 0.32, 0.256, 0.2048 and so on, until the clamp holds it at
                // MinExp.
                _alpha -= _alpha * _parameters.IncrementalSpeedWhileFixating;
            }
            else
            {
                _alpha = _parameters.MaxExp;
            }
            // The clamp also lifts the starting alpha of zero when a fixation begins before any
            // Restart.
            _alpha = MathHelper.Clamp(_alpha, _parameters.MinExp, _parameters.MaxExp);
            return _alpha;
        }

        public void AddFixation(FixationDataEventType eventType)
        {
            switch (eventType)
            {
                case FixationDataEventType.Begin:
                    _gazeIsFixating = true;
                    return;
                case FixationDataEventType.Data:
                    break;
                case FixationDataEventType.End:
                    _gazeIsFixating = false;
                    break;
            }
        }

        public void Restart()
        {
            _alpha = DefaultAlpha;
            _gazeIsFixating = false;
        }

        public void SetParameters(ExponentialSmoothingFilterParams parameter)
        {
            _parameters = parameter;
        }
    }
}
