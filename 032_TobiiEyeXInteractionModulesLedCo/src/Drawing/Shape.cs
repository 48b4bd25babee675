/*
 * Base for drawable shapes. Subclasses supply local bounds and a local containment test. This
 * class keeps fill, opacity, visibility, scale, shear, rotation, translation and pivot, and caches
 * a forward affine matrix and its inverse. Setters only mark the cache stale. Every transform
 * helper rebuilds it on demand, including when an implicit pivot moved because local bounds
 * changed. Global points are mapped to local ones through the inverse, and a non-invertible
 * transform makes those conversions and containment tests report false.
 */
using System;

namespace Tobii.EyeX.Interaction.Modules.LedControl.Drawing
{
    public abstract class Shape : IShape, IScalable, IRotatable, ITranslatable, IFillable, IFadeable, IShearable
    {
        /// <summary>
        /// NaN means no explicit pivot, so the centre of the local bounds is used.
        /// </summary>
        public static readonly Vector2 DefaultPivot = Vector2.NaN;
        protected static readonly IBrush DefaultFill = KnownColor.White;

        private float _rotationAngleDegrees;
        private IBrush _fill;

        public abstract Bounds LocalBounds { get; }

        public abstract bool ContainsLocalPoint(float x, float y);

        protected Shape()
            : this(DefaultFill)
        {
        }

        private AffineMatrix _transform = AffineMatrix.Identity;
        private AffineMatrix _inverseTransform = AffineMatrix.Identity;
        /// <summary>
        /// Starts stale, so the first transform use builds the matrices.
        /// </summary>
        private bool _transformInvalidated = true;
        /// <summary>
        /// Records the pivot the cache was built with. An implicit pivot follows LocalBounds, which
        /// can change without any setter running, for example when a Line's End moves.
        /// </summary>
        private Vector2 _transformPivot;
        /// <summary>
        /// Only meaningful when the matrix is not identity. The inverse helpers check for identity
        /// first.
        /// </summary>
        private bool _transformIsInvertible = true;
        private Vector2 _pivot = Vector2.NaN;
        private Vector2 _translate = Vector2.Zero;
        private Vector2 _scale = Vector2.UnitScale;
        private Vector2 _shear = Vector2.Zero;
        private float _opacity = 1f;

        protected Shape(IBrush fill)
        {
            Fill = fill;
            Visible = true;
        }

        public IBrush Fill
        {
            get { return _fill; }
            // Null becomes Color.Empty, so Fill never returns null and LedGraphics.Draw can call
            // GetColor on it without a check.
            set { _fill = (value ?? Color.Empty); }
        }

        public float Opacity
        {
            get { return _opacity; }
            set
            {
                // Both ends are allowed, so 0 and 1 are accepted.
                if (value < 0f || value > 1f)
                {
                    throw new ArgumentOutOfRangeException("Opacity must be in range [0, 1]");
                }
                _opacity = value;
            }
        }

        public bool Visible { get; set; }

        public Bounds Bounds => ComputeTransformedBounds();

        public Vector2 Pivot
        {
            // With no explicit pivot this follows LocalBounds, and a move of it makes the cached
            // matrices stale.
            get { return _pivot.IsNaN ? LocalBounds.Center : _pivot; }
            set
            {
                _pivot = value;
                _transformInvalidated = true;
            }
        }

        public Vector2 Scale
        {
            get { return _scale; }
            set
            {
                _scale = value;
                _transformInvalidated = true;
            }
        }

        public float ScaleX
        {
            get { return Scale.X; }
            // Goes through the Scale setter, so changing one component also marks the transform
            // stale.
            set { Scale = new Vector2(value, Scale.Y); }
        }

        public float ScaleY
        {
            get { return Scale.Y; }
            set { Scale = new Vector2(Scale.X, value); }
        }

        public Vector2 Shear
        {
            get { return _shear; }
            set
            {
                _shear = value;
                _transformInvalidated = true;
            }
        }

        public float ShearX
        {
            get { return _shear.X; }
            // Uses the Shear setter for the same invalidation as the whole-vector property.
            set { Shear = new Vector2(value, Shear.Y); }
        }

        public float ShearY
        {
            get { return _shear.Y; }
            set { Shear = new Vector2(Shear.X, value); }
        }

        public Vector2 Translation
        {
            get { return _translate; }
            set
            {
                _translate = value;
                _transformInvalidated = true;
            }
        }

        public float TranslateX
        {
            get { return Translation.X; }
            set { Translation = new Vector2(value, Translation.Y); }
        }

        public float TranslateY
        {
            get { return Translation.Y; }
            set { Translation = new Vector2(Translation.X, value); }
        }

        public float RotationAngleDegrees
        {
            get { return _rotationAngleDegrees; }
            set
            {
                _rotationAngleDegrees = value;
                _transformInvalidated = true;
            }
        }

        /// <summary>
        /// The forward transform always exists, so this returns nothing and never fails.
        /// </summary>
        public void ConvertToGlobalPoint(ref Vector2 point)
        {
            TransformPoint(ref point);
        }

        /// <summary>
        /// Returns false and leaves the point unchanged when the transform cannot be inverted.
        /// </summary>
        public bool TryConvertToLocalPoint(ref Vector2 point)
        {
            return InverseTransformPoint(ref point);
        }

        public bool TryConvertToLocalPoint(ref float x, ref float y)
        {
            return InverseTransformPoint(ref x, ref y);
        }

        public bool ContainsPoint(Vector2 point)
        {
            return ContainsPoint(point.X, point.Y);
        }

        public bool ContainsPoint(float x, float y)
        {
            // Short-circuits. For example, ScaleX set to 0 flattens the shape into a singular
            // matrix, so ContainsPoint is false for every point.
            return InverseTransformPoint(ref x, ref y)
                   && ContainsLocalPoint(x, y);
        }

        public bool ContainsLocalPoint(Vector2 point)
        {
            return ContainsLocalPoint(point.X, point.Y);
        }

        /// <summary>
        /// Steps go onto the matrix in the order scale, shear, rotate, translate, with the first
        /// three about the same pivot. A unit scale, zero shear, zero rotation or zero translation
        /// is skipped.
        /// </summary>
        private void RecomputeTransforms()
        {
            // Rebuilding from identity each time keeps earlier steps from piling up across
            // recomputes.
            _transform.SetIdentity();

            // Reads Pivot once, since with no explicit pivot it computes LocalBounds, and stores
            // it for the staleness check.
            var pivot = _transformPivot = Pivot;
            if (Scale != Vector2.UnitScale)
            {
                _transform.ScaleAt(_scale.X, _scale.Y, pivot.X, pivot.Y);
            }

            if (Shear != Vector2.Zero)
            {
                _transform.ShearAt(_shear.X, _shear.Y, pivot.X, pivot.Y);
            }

            // float.Epsilon is the smallest positive float, so any non-zero angle rotates.
            if (Math.Abs(_rotationAngleDegrees) > float.Epsilon)
            {
                _transform.RotateAt(_rotationAngleDegrees, pivot.X, pivot.Y);
            }

            if (Translation != Vector2.Zero)
            {
                _transform.Translate(_translate.X, _translate.Y);
            }

            if (_transform.IsIdentity)
            {
                // This branch leaves _transformIsInvertible as it was. The inverse helpers test
                // for identity before reading it, so an old false value has no effect here.
                _inverseTransform.SetIdentity();
            }
            else
            {
                _inverseTransform = _transform;
                // A singular matrix leaves the inverse as an uninverted copy. The flag stops the
                // inverse helpers from using it.
                _transformIsInvertible = _transform.HasInverse;
                if (_transformIsInvertible)
                {
                    _inverseTransform.Invert();
                }
            }

            _transformInvalidated = false;
        }

        /// <summary>
        /// Reading Pivot recomputes LocalBounds when no explicit pivot is set, so each staleness
        /// check can cost a bounds computation.
        /// </summary>
        private bool TransformIsStale => _transformInvalidated || Pivot != _transformPivot;

        protected AffineMatrix Transform
        {
            get
            {
                if (TransformIsStale)
                {
                    RecomputeTransforms();
                }
                return _transform;
            }
        }

        protected Bounds TransformBounds(Bounds bounds)
        {
            if (TransformIsStale)
            {
                RecomputeTransforms();
            }

            // Identity returns the bounds unchanged, skipping the matrix work.
            if (_transform.IsIdentity)
            {
                return bounds;
            }

            return bounds.Transform(_transform);
        }

        protected void TransformPoint(ref Vector2 point)
        {
            if (TransformIsStale)
            {
                RecomputeTransforms();
            }

            if (_transform.IsIdentity)
            {
                return;
            }

            _transform.TransformPoint(ref point);
        }

        protected void TransformPoints(Vector2[] points)
        {
            if (TransformIsStale)
            {
                RecomputeTransforms();
            }

            if (_transform.IsIdentity)
            {
                return;
            }

            _transform.TransformPoints(points);
        }

        protected void TransformVector(ref Vector2 vector)
        {
            if (TransformIsStale)
            {
                RecomputeTransforms();
            }

            if (_transform.IsIdentity)
            {
                return;
            }

            _transform.TransformVector(ref vector);
        }

        protected void TransformVectors(Vector2[] vectors)
        {
            if (TransformIsStale)
            {
                RecomputeTransforms();
            }

            if (_transform.IsIdentity)
            {
                return;
            }

            _transform.TransformVectors(vectors);
        }

        protected bool InverseTransformPoint(ref Vector2 point)
        {
            if (TransformIsStale)
            {
                RecomputeTransforms();
            }

            // An identity inverse leaves the point as it is and reports success, whatever the
            // invertibility flag says.
            if (_inverseTransform.IsIdentity)
            {
                return true;
            }

            if (!_transformIsInvertible)
            {
                return false;
            }

            _inverseTransform.TransformPoint(ref point);
            return true;
        }

        protected bool InverseTransformPoint(ref float x, ref float y)
        {
            if (TransformIsStale)
            {
                RecomputeTransforms();
            }

            if (_inverseTransform.IsIdentity)
            {
                return true;
            }

            if (!_transformIsInvertible)
            {
                return false;
            }

            _inverseTransform.TransformPoint(ref x, ref y);
            return true;
        }

        private Bounds ComputeTransformedBounds()
        {
            // Goes through the Transform property, so a stale cache is rebuilt before the bounds
            // are mapped.
            return LocalBounds.Transform(Transform);
        }
    }
}
