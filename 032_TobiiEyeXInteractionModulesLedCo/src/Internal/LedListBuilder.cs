/*
 * Collects LEDs in order. On Build it checks that no LED ID repeats, then returns a new list
 * holding them.
 */
using System.Collections.Generic;

namespace Tobii.EyeX.Interaction.Modules.LedControl.Internal
{
    internal class LedListBuilder : IBuilder<List<Led>>
    {
        /// <summary>
        /// Matches the 105 keys that the standard keyboard layout template adds.
        /// </summary>
        public const int StandardKeyboardKeyCount = 105;

        public IBounds Bounds
        {
            // Computed from the current LEDs on every access.
            get { return _leds.ComputeBounds(); }
        }

        private readonly List<Led> _leds;

        public LedListBuilder(int capacity = StandardKeyboardKeyCount)
        {
            _leds = new List<Led>(capacity);
        }

        public LedListBuilder Add(Led led)
        {
            _leds.Add(led);
            return this;
        }

        public List<Led> Build()
        {
            AssertValidParameters();

            return Create();
        }

        public LedListBuilder Transform(Matrix matrix)
        {
            // Applies only to the LEDs added so far; later Adds are not transformed.
            foreach (var led in _leds)
            {
                led.Bounds.Transform(matrix);
            }

            return this;
        }

        private List<Led> Create()
        {
            return new List<Led>(_leds);
        }

        private void AssertValidParameters()
        {
            var idSet = new HashSet<LedId>();
            foreach (var led in _leds)
            {
                // HashSet.Add returns false on a repeat, so the first duplicated ID is the one
                // reported.
                if (!idSet.Add(led.Id))
                {
                    throw new BuilderAssertionException("Two or more occurances of LED with ID: " + led.Id);
                }
            }
        }
    }
}
