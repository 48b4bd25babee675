/*
 * Smooths a stream of float samples exponentially, blending each new sample with the previous
 * output using a weight supplied on every call.
 */
namespace Tobii.Tech.NETCommon.TrackingDevice.Utility
{
    internal class LowPassFilter
    {
        private float _hatXPrev;

        private bool _firstTime = true;

        public bool HasLastRawValue
        {
            get
            {
                return !_firstTime;
            }
        }

        public float Last()
        {
            return _hatXPrev;
        }

        public float Filter(float x, float alpha)
        {
            float result;
            if (_firstTime)
            {
                _firstTime = false;
                // The first sample passes through unblended, since there is no earlier output yet.
                result = x;
            }
            else
            {
                // For example, alpha 0.25, x 8 and a previous output of 4 give 2 + 3 = 5.
                result = alpha * x + (1f - alpha) * _hatXPrev;
            }
            _hatXPrev = result;
            return result;
        }
    }
}
