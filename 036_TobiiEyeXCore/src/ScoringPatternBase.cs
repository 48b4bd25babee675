/*
 * Picks subsets of a fixed set of weighted areas by comparing their centre coordinates with a
 * rectangle corner or a point, one axis at a time. Subclasses supply the areas, their bounding
 * box, and two position lists, PatternByX and PatternByY, that index into the areas.
 * PartitionFromRectangle chooses a corner and the comparisons, and PartitionFromVector decides
 * which axes to partition and intersects the results. IterativePartition searches a list outward
 * from a guessed position for where the comparison result flips and returns one side of it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.Tech.NETCommon.Mathematics;

// ReSharper disable CompareOfFloatsByEqualityOperator

namespace Tobii.EyeX.Core
{
    /// <summary>
    /// Represents a scoring pattern of <see cref="WeightedArea">weighted areas</see>
    /// </summary>
    internal abstract class ScoringPatternBase
    {
        // ReSharper disable once InconsistentNaming
        public abstract WeightedArea[] WeightedAreas { get; }
        public abstract Rectangle BoundingBox { get; }
        public abstract int[] PatternByX { get; }
        public abstract int[] PatternByY { get; }

        /// <summary>
        /// These are passed in as the axis comparisons, and IterativePartition tells them apart by
        /// evaluating comparison(0, 1).
        /// </summary>
        private static Boolean LessThan(Double a, Double b) { return a < b; }
        private static Boolean GreaterThan(Double a, Double b) { return a > b; }

        public Int32[] PartitionFromRectangle(Rectangle rectangle, Func<Double, Int32> guessStartIndex)
        {
            // On each axis the edge with the smaller absolute coordinate is used, with ties going
            // to Left or Top. For Left -2 and Right 5 the left edge is taken and X is compared
            // with GreaterThan.
            var xLeftOrRight = Math.Abs(rectangle.Left) <= Math.Abs(rectangle.Right);
            var yTopOrBottom = Math.Abs(rectangle.Top) <= Math.Abs(rectangle.Bottom);

            if (xLeftOrRight)
            {
                return yTopOrBottom
                       ? PartitionFromVector(rectangle.TopLeft, GreaterThan, GreaterThan, guessStartIndex)
                       : PartitionFromVector(rectangle.BottomLeft, GreaterThan, LessThan, guessStartIndex);
            }

            return yTopOrBottom
                   ? PartitionFromVector(rectangle.TopRight, LessThan, GreaterThan, guessStartIndex)
                   : PartitionFromVector(rectangle.BottomRight, LessThan, LessThan, guessStartIndex);
        }

        public Int32[] PartitionFromVector(
            Vector2 vector, Func<Double, Double, Boolean> xComparison, Func<Double, Double, Boolean> yComparison, Func<Double, Int32> guessStartIndex)
        {
            // The bounding box edges count as inside.
            var xOutside = vector.X < BoundingBox.Left || vector.X > BoundingBox.Right;
            var yOutside = vector.Y < BoundingBox.Top || vector.Y > BoundingBox.Bottom;

            if (!xOutside && !yOutside)
            {
                var xGuessStartIndex = guessStartIndex(vector.X);
                var yGuessStartIndex = guessStartIndex(vector.Y);
                var xPartitionLess = PartitionByX(vector.X, xComparison, xGuessStartIndex);
                var yPartitionLess = PartitionByY(vector.Y, yComparison, yGuessStartIndex);
                return xPartitionLess.Intersect(yPartitionLess).ToArray();
            }
            if (!xOutside && yOutside)
            {
                var xGuessStartIndex = guessStartIndex(vector.X);
                return PartitionByX(vector.X, xComparison, xGuessStartIndex).ToArray();
            }
            if (xOutside && !yOutside)
            {
                var yGuessStartIndex = guessStartIndex(vector.Y);
                return PartitionByY(vector.Y, yComparison, yGuessStartIndex).ToArray();
            }
            // When the point is outside on both axes, the whole PatternByX list is returned.
            return PatternByX;
        }

        public IEnumerable<int> PartitionByX(double partition, Func<double, double, bool> comparison, int guessStartIndex)
        {
            return IterativePartition(
                partition,
                comparison,
                guessStartIndex,
                PatternByX,
                index => WeightedAreas[index].Center.X);
        }

        public IEnumerable<int> PartitionByY(double partition, Func<double, double, bool> comparison, int guessStartIndex)
        {
            return IterativePartition(
                partition,
                comparison,
                guessStartIndex,
                PatternByY,
                index => WeightedAreas[index].Center.Y);
        }

        public IEnumerable<int> IterativePartition(
            double partition, Func<double, double, bool> comparison, int guessStartIndex, int[] indexList, Func<int, double> valueFromIndex)
        {
            // guessStartIndex must be a valid position in indexList. The walk is bounded by
            // WeightedAreas.Length, so indexList is expected to have that same length.
            var valueAtGuess = comparison(valueFromIndex(indexList[guessStartIndex]), partition);
            var partitionIndex = 0;
            var guessIterationCount = 1;
            while (true)
            {
                // Each round checks one step above the guess and then one step below, so the
                // nearest flip wins, with the upper side first on a tie. For centre values 1, 3,
                // 5, 7, partition 4, GreaterThan and guess 0, the first flip is at position 2,
                // giving partitionIndex 2.
                var upperIndexStep = guessStartIndex + guessIterationCount;
                if (upperIndexStep < WeightedAreas.Length && comparison(valueFromIndex(indexList[upperIndexStep]), partition) != valueAtGuess)
                {
                    partitionIndex = valueAtGuess ? upperIndexStep - 1 : upperIndexStep;
                    break;
                }

                var lowerIndexStep = guessStartIndex - guessIterationCount;
                if (lowerIndexStep >= 0 && comparison(valueFromIndex(indexList[lowerIndexStep]), partition) != valueAtGuess)
                {
                    partitionIndex = valueAtGuess ? lowerIndexStep + 1 : lowerIndexStep;
                    break;
                }

                // If no flip appears within Length steps, every entry agrees with the guess, so
                // the result is either all of PatternByX or nothing.
                if (guessIterationCount > WeightedAreas.Length)
                {
                    return valueAtGuess ? PatternByX : new int[] { };
                }

                ++guessIterationCount;
            }

            // With LessThan the first partitionIndex entries are kept; with GreaterThan the first
            // partitionIndex - 1 entries are dropped.
            return comparison(0, 1) ? indexList.Take(partitionIndex).ToArray() : indexList.Skip(partitionIndex - 1).ToArray();
        }
    }
}
