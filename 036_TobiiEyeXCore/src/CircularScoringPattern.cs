/*
 * Builds a disc of weighted sample areas: a centre cell plus concentric rings of points, spaced
 * within the given separation limits. Each point on a ring carries an equal share of that ring's
 * annulus area and the weight that weightFunction gives for the ring radius. Generate then stores
 * index orders sorted by X and by Y. It also stores a 512-entry table that maps an X coordinate to
 * a position in the X order. PartitionFromRectangle hands that table lookup to the base class as a
 * starting-index guess. Generate must run before the other members are used, since the arrays are
 * only filled there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Core
{
    internal class CircularScoringPattern : ScoringPatternBase, IScoringPattern
    {
        private WeightedArea[] _weightedAreas;
        private Rectangle _boundingBox;
        private int[] _patternByX;
        private int[] _patternByY;

        private const int _indexTableSize = 512;
        private int[] _valueToIndexTable;

        public override WeightedArea[] WeightedAreas { get { return _weightedAreas;} }
        public override Rectangle BoundingBox { get { return _boundingBox; } }
        public override int[] PatternByX { get { return _patternByX; } }
        public override int[] PatternByY { get { return _patternByY; } }

        public double Radius { get; private set; }

        public void Generate(double minSeparation, double maxSeparation, double radius, Func<double, double> weightFunction)
        {
            _boundingBox = new Rectangle(-radius, -radius, radius*2, radius * 2);
            Radius = radius;

            // Example: radius 10, minSeparation 2, maxSeparation 4 gives floor(2.5) = 2 and
            // ceil(5) = 5, so 5 rings spaced 2 apart. The loop below places rings at radii 2, 4, 6
            // and 8, and the centre cell has area pi*1^2.
            var minRingCount = Math.Floor(radius / maxSeparation);
            var maxRingCount = Math.Ceiling(radius / minSeparation);
            var ringCount = Math.Max(minRingCount, maxRingCount);
            var ringSeparation = radius/ringCount;

            var weightedAreas = new List<WeightedArea>();

            //center circle    
            weightedAreas.Add(new WeightedArea(new Vector2(0.0, 0.0), Math.PI*Math.Pow(ringSeparation/2.0, 2), weightFunction(0)));

            for (int i = 1; i < ringCount; i++)
            {
                var ringRadius = ringSeparation*i;
                var outerCircumference = ringRadius*2*Math.PI;
                // Continuing the example, ring radius 2 has circumference about 12.57, giving
                // floor(3.14) = 3 and ceil(6.28) = 7, so 7 points.
                var minPointCount = Math.Floor(outerCircumference/maxSeparation);
                var maxPointCount = Math.Ceiling(outerCircumference/minSeparation);
                var pointCount = Math.Max(minPointCount, maxPointCount);
                // The annulus from ringRadius - sep/2 to ringRadius + sep/2 has area
                // 2*pi*ringRadius*sep; for radius 2 and separation 2 that is 8*pi, about 25.13,
                // shared as about 3.59 per point.
                var ringArea = (Math.PI*Math.Pow(ringRadius + ringSeparation/2.0, 2) - Math.PI*Math.Pow(ringRadius - ringSeparation/2.0, 2))/pointCount;

                var weight = weightFunction(ringRadius);

                var angleSeparation = 2*Math.PI/pointCount;

                // Odd rings are turned by half a step, so their points sit between those of the
                // even rings.
                var angleOffset = i%2 == 0 ? 0 : angleSeparation/2.0;

                for (int j = 0; j < pointCount; j++)
                {
                    var positionX = ringRadius*Math.Cos(j*angleSeparation + angleOffset);
                    var positionY = ringRadius*Math.Sin(j*angleSeparation + angleOffset);

                    weightedAreas.Add(new WeightedArea(new Vector2(positionX, positionY), ringArea, weight));
                }
            }

            _weightedAreas = weightedAreas.ToArray();

            // Index orders over all areas, sorted by centre X and by centre Y; only the X order
            // gets a lookup table.
            var indexes = RecursionExtensions.Generate(0, i => i+1, i => i<_weightedAreas.Length);
            _patternByX = indexes.OrderBy(i => _weightedAreas[i].Center.X).ToArray();
            _patternByY = indexes.OrderBy(i => _weightedAreas[i].Center.Y).ToArray();

            _valueToIndexTable = BuildValueToIndexTable(_patternByX.Length, idx => _weightedAreas[_patternByX[idx]].Center.X);
        }

        /// <summary>
        /// Samples 512 evenly spaced positions of the sorted order and drops each position into the
        /// bucket for its coordinate over [-Radius, Radius]. It then fills the empty buckets: those
        /// before the first filled bucket take its value, and later ones carry the previous value
        /// forward. Zero serves as the empty marker, so a stored position 0 is also overwritten by
        /// this fill.
        /// </summary>
        private int[] BuildValueToIndexTable(int patternLength, Func<int,double> patternSampler)
        {
            var table = new int[_indexTableSize];

            for (int i = 0; i < _indexTableSize; i++)
            {
                // Integer division: for 100 areas, i = 256 gives sorted position 50.
                var x = (i*patternLength)/_indexTableSize;
                var p = patternSampler(x);
                // Maps -Radius..Radius onto 0..512; with Radius 10 a coordinate of 0 lands in
                // bucket 256.
                var pp = (_indexTableSize*(p + Radius))/(2*Radius);
                table[(int)pp] = x;
            }

            // If every bucket is zero, FindIndex returns -1 and the leading fill loop does not
            // run.
            var firstNonzeroIndex = table.ToList().FindIndex(0, _indexTableSize, x => x != 0);
            var firstNonzeroValue = firstNonzeroIndex < 0 ? 0 : table[firstNonzeroIndex];
            for (int i = 0; i < firstNonzeroIndex; i++)
            {
                table[i] = firstNonzeroValue;
            }

            var lastValue = table[0];
            for (int i = 1; i < _indexTableSize; i++)
            {
                if (table[i] == 0)
                {
                    table[i] = lastValue;
                }else {
                    lastValue = table[i];
                }
            }

            return table;
        }

        public int[] PartitionFromRectangle(Rectangle rectangle)
        {
            return PartitionFromRectangle(rectangle, GetGuessStartIndexFromPartition);
        }

        /// <summary>
        /// Uses the same bucket mapping as the table build; partitions outside [-Radius, Radius)
        /// fall back to the centre bucket's entry.
        /// </summary>
        private int GetGuessStartIndexFromPartition(double partition)
        {
            var index = (int)((_indexTableSize * (partition + Radius)) / (2 * Radius));

            if (index < 0 || index >= _indexTableSize)
            {
                return _valueToIndexTable[_indexTableSize / 2];
            }

            return _valueToIndexTable[index];
        }
    }
}
