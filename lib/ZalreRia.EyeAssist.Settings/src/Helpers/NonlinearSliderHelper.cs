namespace ZalreRia.EyeAssist.Settings.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Maps a slider's steps onto a scale of values that does not grow evenly (step to value).
    /// </summary>
    public class NonlinearSliderHelper
    {
        private readonly SortedDictionary<int, int> _scale;

        public NonlinearSliderHelper(IDictionary<int, int> scale)
        {
            _scale = new SortedDictionary<int, int>(scale);
        }

        /// <summary>
        /// The value of the step nearest to <paramref name="step"/>.
        /// </summary>
        public int ConvertToValue(double step)
        {
            return _scale.OrderBy(entry => Math.Abs(entry.Key - step)).First().Value;
        }

        /// <summary>
        /// The step whose value is nearest to <paramref name="value"/> (the lower step on a tie).
        /// </summary>
        public double ConvertToStep(int value)
        {
            return _scale.OrderBy(entry => Math.Abs(entry.Value - value)).First().Key;
        }

        /// <summary>
        /// True when <paramref name="value"/> lies between the scale's smallest and largest values.
        /// </summary>
        public bool IsValueWithinRange(int value)
        {
            return value >= _scale.Values.Min() && value <= _scale.Values.Max();
        }
    }
}
