/*
 * Estimates how much of a rectangle a shape covers by testing sample points. Sample clears the
 * counters, skips all work when the shape's bounds miss the rectangle, and then calls the derived
 * SampleInternal, which feeds points to SamplePoint. Count, HitCount, HitRatio and
 * WeightedCoverage then report the result of that last call.
 */
using System;
using System.Runtime.CompilerServices;

namespace Tobii.EyeX.Interaction.Modules.LedControl.Drawing
{
    public abstract class SamplePatternBase : ISamplePattern
    {
        private readonly IShape _shape;
        private readonly Bounds _shapeLocalBounds;
        private readonly Bounds _shapeBounds;
        private int _hitCount;
        private int _count;
        private float _totalWeight;
        private float _hitWeight;

        protected SamplePatternBase(IShape shape)
        {
            _shape = shape;
            _shapeLocalBounds = shape.LocalBounds;
            _shapeBounds = shape.Bounds;
        }

        public int Count
        {
            get { return _count; }
        }

        public int HitCount
        {
            get { return _hitCount; }
        }

        public float HitRatio
        {
            get { return Count == 0 ? 0f : (float)HitCount / Count; }
        }

        public float WeightedCoverage
        {
            // Zero when nothing was sampled; e.g. a hit weight of 0.375 out of a total of 0.5
            // gives 0.75.
            get { return Count == 0 ? 0 : _hitWeight / _totalWeight; }
        }

        public void Sample(Bounds bounds)
        {
            _count = 0;
            _hitCount = 0;
            _totalWeight = 0f;
            _hitWeight = 0f;

            if (!_shapeBounds.Overlaps(bounds))
            {
                return;
            }

            SampleInternal(bounds);
        }

        protected bool SamplePoint(Vector2 point, float weight = 1)
        {
            // A point that cannot be mapped into shape-local space is not counted, and false tells
            // the caller to stop sampling.
            if (!_shape.TryConvertToLocalPoint(ref point))
            {
                return false;
            }

            // The local bounds test is a cheap reject that runs before the exact shape test.
            if (_shapeLocalBounds.Contains(point) && _shape.ContainsLocalPoint(point.X, point.Y))
            {
                _hitCount++;
                _hitWeight += weight;
            }

            _count++;
            _totalWeight += weight;
            return true;
        }

        protected abstract bool SampleInternal(Bounds bounds);
    }
}
