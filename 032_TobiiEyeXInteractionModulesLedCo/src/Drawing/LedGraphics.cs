/*
 * Renders shapes into a fixed array of LED colours. ledBounds and ledColors are parallel arrays
 * indexed by LED. Draw samples each LED's rectangle against a shape and alpha-blends the brush
 * colour into that LED, weighted by shape opacity and coverage. Commit hands the array on through
 * the commit delegate and can then call the update delegate.
 */
using System;

namespace Tobii.EyeX.Interaction.Modules.LedControl.Drawing
{
    internal sealed class LedGraphics : ILedGraphics
    {
        private readonly Bounds[] _ledBounds;
        private readonly Color[] _ledColors;
        private readonly Func<bool> _commit;
        private readonly Func<bool> _requestUpdate;

        internal LedGraphics(Bounds bounds, Bounds[] ledBounds, Color[] ledColors, Func<bool> commit, Func<bool> requestUpdate, AntiAliasingFilter filter = AntiAliasingFilter.NearestPointFilter)
        {
            // The arrays are read with the same index in Draw, so unequal lengths would pair LEDs
            // with the wrong colours.
            if (ledBounds.Length != ledColors.Length)
            {
                throw new ArgumentException("ledBounds and ledColors needs to have the same length");
            }
            Bounds = bounds;
            _ledBounds = ledBounds;
            _ledColors = ledColors;
            // Only commit is null-checked. Commit(true) calls requestUpdate, so a caller that
            // passes null must use Commit(false).
            _commit = commit ?? throw new ArgumentNullException("commit cannot be null");
            _requestUpdate = requestUpdate;
            Filter = filter;
        }

        public AntiAliasingFilter Filter { get; set; }

        public Bounds Bounds { get; }

        public int LedCount => _ledColors.Length;

        public bool Commit(bool requestUpdate)
        {
            if (requestUpdate)
            {
                // && short-circuits, so an update is requested only when the commit succeeded.
                return _commit.Invoke()
                       && _requestUpdate.Invoke();
            }
            return _commit.Invoke();
        }

        public void Fill(Color color)
        {
            // Fill is a Draw of a rectangle covering the whole Bounds, so it blends with the
            // existing colours instead of overwriting them.
            var rectangle = new Rectangle(Bounds.Min.X, Bounds.Min.Y, Bounds.Width, Bounds.Height, color);
            Draw(rectangle);
        }

        public void Draw(Shape shape)
        {
            // Shapes whose bounds are empty change no LED.
            if (shape.Bounds.IsEmpty)
            {
                return;
            }

            var fill = shape.Fill;
            // Only proportional spatial brushes get the LED centre in shape-local coordinates.
            // Every other brush gets the global centre.
            var proportionalFill = (fill as SpatialBrush)?.IsProportional == true;
            var sampler = Filter.Create(shape, 19, 19);

            var ledCount = _ledColors.Length;
            var shapeOpacity = shape.Opacity;
            var shapeLocalBounds = shape.LocalBounds;

            for (var i = 0; i < ledCount; i++)
            {
                sampler.Sample(_ledBounds[i]);

                // An LED whose rectangle the shape does not touch keeps its colour.
                if (sampler.HitCount == 0)
                {
                    continue;
                }

                var ledGlobalCenter = _ledBounds[i].Center;
                var ledLocalCenter = ledGlobalCenter;
                // A non-invertible shape transform skips the LED, because no local point exists
                // for the brush.
                if (!shape.TryConvertToLocalPoint(ref ledLocalCenter))
                {
                    continue;
                }

                var shapeColor = fill.GetColor(shapeLocalBounds, proportionalFill ? ledLocalCenter : ledGlobalCenter);
                // The brush alpha is scaled by opacity times coverage. For example, opacity 0.5
                // and a hit ratio of 0.4 multiply the alpha by 0.2 before blending over the
                // current LED colour.
                _ledColors[i] = AlphaBlending.Blend(shapeColor.WithMultipliedAlpha(shapeOpacity * sampler.HitRatio), _ledColors[i]);
            }
        }
    }
}
