/*
 * Holds validated gradient stops, which are colors paired with ascending positions. It maps a
 * scalar to a color by linear interpolation between the two stops around it. Derived classes
 * supply the scalar and the proportional flag that selects the allowed position range.
 */
using System;

namespace Tobii.EyeX.Interaction.Modules.LedControl.Drawing
{
    /// <summary>
    /// Gradient brush for shapes.
    /// </summary>
    public abstract class GradientBrush : SpatialBrush
    {
        /// <summary>
        /// The checks run before any state is set, in this order: equal lengths, at least two
        /// stops, then order and range. The arrays are stored as passed, not copied.
        /// </summary>
        protected GradientBrush(bool proportional, Color[] colors, float[] positions) : base(proportional)
        {
            AssertSize(colors, positions);
            AssertColors(colors);
            AssertPositions(proportional, positions);

            IsOpaque = Brush.DetermineOpacity(colors);
            Colors = colors;
            Positions = positions;
        }

        public override bool IsOpaque { get; }

        protected Color[] Colors { get; }

        protected float[] Positions { get; }

        protected Color GetInterpolatedColor(float value)
        {
            // Values at or beyond the end stops clamp to the end colors.
            if (value <= Positions[0])
            {
                return Colors[0];
            }

            int last = Positions.Length - 1;
            if (value >= Positions[last])
            {
                return Colors[last];
            }

            int foundIndex = Array.BinarySearch(Positions, value);
            if (foundIndex >= 0)
            {
                return Colors[foundIndex];
            }

            // Here value lies strictly between the first and last positions and matches none of
            // them, so the complement is the first larger position. That index is at least 1, so
            // previousIndex is valid and pos1 > pos0. E.g. positions [0, 0.5, 1] and value 0.75
            // give insertIndex 2, and normalizedValue = (0.75 - 0.5) / 0.5 = 0.5.
            int insertIndex = ~foundIndex;
            int previousIndex = insertIndex - 1;

            float pos1 = Positions[insertIndex];
            float pos0 = Positions[previousIndex];

            float normalizedValue = (value - pos0) / (pos1 - pos0);
            return Color.Lerp(Colors[previousIndex], Colors[insertIndex], normalizedValue);
        }

        private static void AssertSize(Color[] colors, float[] positions)
        {
            if (colors.Length != positions.Length)
                throw new ArgumentException("Color and position arrays must have the same size");
        }
        private static void AssertColors(Color[] colors)
        {
            if (colors.Length < 2)
                throw new ArgumentException("At least two colors/positions are required");
        }

        private static void AssertPositions(bool proportional, float[] positions)
        {
            for (int i = 0; i < positions.Length; ++i)
            {
                // Equal neighbouring positions pass this check.
                if (i > 0 && positions[i] < positions[i - 1])
                {
                    throw new ArgumentException("Positions must be in ascending order");
                }

                if (proportional)
                {
                    // Proportional positions must lie in [0, 1]; otherwise only negative positions
                    // are rejected.
                    if (positions[i] < 0 || positions[i] > 1)
                    {
                        throw new ArgumentException("Invalid position at index " + i + ": " + positions[i] +
                                                    ". Must be normalized in range [0, 1]");
                    }
                }
                else if (positions[i] < 0)
                {
                    throw new ArgumentException("Invalid position at index " + i + ": " + positions[i] +
                                                ". Must be greater or equal to zero.");
                }
            }
        }
    }
}
