/*
 * Extension methods that turn rectangular IBounds into Rectangle values and test interactors
 * against rectangles, bounds and points. ToRectangle2 rebuilds the rectangle from the X, Y, Width
 * and Height data values on every call. ToRectangleNoTypeCheck2 first looks for a rectangle cached
 * as a property on the bounds and, on a miss, builds and caches one. The cache is read and written
 * under the bounds' object lock, and the public CacheRectangle2 overload lets callers replace it.
 * The intersection and containment tests branch on the bounds type, treating Empty separately.
 */
namespace Tobii.EyeX.Interaction.Core.Interactors
{
    using System;

    using Tobii.Tech.NETCommon.Mathematics;
    using Tobii.EyeX.Common.PropertyBag;
    using Tobii.EyeX.Framework;

    public static class IBoundsExtensions
    {
        /// <summary>
        /// Name of the property under which the cached Rectangle lives on the bounds' own property
        /// bag.
        /// </summary>
        private const string CachedRectangle = "cachedRectangle";

        /// <summary>
        /// Null or non-rectangular bounds throw ArgumentException; this method neither reads nor
        /// writes the cache.
        /// </summary>
        public static Rectangle ToRectangle2(this IBounds bounds)
        {
            if (bounds == null)
            {
                throw new ArgumentException("Bounds is null.", "bounds");
            }
            if (bounds.BoundsType != BoundsType.Rectangular)
            {
                throw new ArgumentException("Invalid bounds type.", "bounds");
            }

            var data = bounds.Data;
            return new Rectangle(data.GetValueLean<double>("X"), data.GetValueLean<double>("Y"), data.GetValueLean<double>("Width"), data.GetValueLean<double>("Height"));
        }

        /// <summary>
        /// The bounds must be rectangular and also implement IInteractionObject and IPropertyBag,
        /// or the casts throw. Once cached, the rectangle does not follow later data changes until
        /// CacheRectangle2 replaces it.
        /// </summary>
        public static Rectangle ToRectangleNoTypeCheck2(this IBounds bounds)
        {
            Rectangle rect;
            // Holding the lock across lookup and create-on-miss keeps two threads from both
            // missing and both creating the property.
            lock (((IInteractionObject)bounds).GetObjectLock())
            {
                IProperty cached;
                if (((IPropertyBag)bounds).TryGetProperty(CachedRectangle, out cached))
                {
                    rect = (Rectangle)cached.Value;
                }
                else
                {
                    rect = CacheRectangle2(bounds);
                }
            }
            return rect;
        }

        /// <summary>
        /// Called under the caller's lock; reads the four data values, stores the rectangle as the
        /// cached property and returns it.
        /// </summary>
        private static Rectangle CacheRectangle2(this IBounds bounds)
        {
            var data = bounds.Data;

            double x = data.GetValueLean<double>("X");
            double y = data.GetValueLean<double>("Y");
            double width = data.GetValueLean<double>("Width");
            double height = data.GetValueLean<double>("Height");

            var rect = new Rectangle(x, y, width, height);
            ((IMutablePropertyBag)bounds).CreateProperty(CachedRectangle, rect, "volatile");

            return rect;
        }

        /// <summary>Updates the cached rectangle.</summary>
        public static void CacheRectangle2(this IBounds bounds, Rectangle rect, bool checkForCachedRectangle)
        {
            // With checkForCachedRectangle false the lookup is skipped and CreateProperty is
            // called directly; with true an existing cached entry is updated in place and a
            // missing one is created.
            lock (((IInteractionObject)bounds).GetObjectLock())
            {
                IProperty cached;
                if (checkForCachedRectangle && ((IPropertyBag)bounds).TryGetProperty(CachedRectangle, out cached))
                {
                    cached.Value = rect;
                }
                else
                {
                    ((IMutablePropertyBag)bounds).CreateProperty(CachedRectangle, rect, "volatile");
                }
            }
        }

        /// <summary>
        /// Empty bounds intersect only an empty rectangle; rectangular bounds compare through the
        /// cache; any other type throws. Example: cached 0,0,10,10 against 5,5,10,10 overlaps, so
        /// true.
        /// </summary>
        public static bool IntersectsWith2(this IInteractor interactor, Rectangle rectangle)
        {
            var bounds = interactor.Bounds;
            switch (bounds.BoundsType)
            {
                case BoundsType.Empty:
                    return rectangle.IsEmpty;

                case BoundsType.Rectangular:
                    return bounds.ToRectangleNoTypeCheck2().IntersectsWith(rectangle);

                default:
                    throw new ArgumentException("Invalid bounds type.", "interactor");
            }
        }

        /// <summary>
        /// Empty matches only an Empty query; rectangular bounds never intersect an Empty query and
        /// are compared with ToRectangleNoTypeCheck on both sides for a rectangular one; any other
        /// combination throws.
        /// </summary>
        public static bool IntersectsWith2(this IInteractor interactor, IBounds queryBounds)
        {
            var bounds = interactor.Bounds;

            var type = bounds.BoundsType;
            var queryBoundsType = queryBounds.BoundsType;

            switch (type)
            {
                case BoundsType.Empty:
                    return (queryBoundsType == BoundsType.Empty);

                case BoundsType.Rectangular:
                {
                    if (queryBoundsType == BoundsType.Empty)
                    {
                        return false;
                    }
                    if (queryBoundsType == BoundsType.Rectangular)
                    {
                        return bounds.ToRectangleNoTypeCheck().IntersectsWith(queryBounds.ToRectangleNoTypeCheck());
                    }
                    throw new ArgumentException("Invalid bounds type.", "interactor");
                }

                default:
                    throw new ArgumentException("Invalid bounds type.", "interactor");
            }
        }

        /// <summary>
        /// Bounds of any non-rectangular type, including Empty, never contain a point; rectangular
        /// ones test the cached rectangle.
        /// </summary>
        public static bool Contains2(this IInteractor interactor, Tobii.Common.Mathematics.Vector2 point)
        {
            var bounds = interactor.Bounds;

            if (bounds.BoundsType == BoundsType.Rectangular)
            {
                var rect = bounds.ToRectangleNoTypeCheck2();
                return rect.Contains(point);
            }
            return false;
        }
    }
}
