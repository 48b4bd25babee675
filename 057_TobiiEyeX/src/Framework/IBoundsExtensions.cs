/*
 * Turns bounds into rectangles and runs hit tests on interactors. ToRectangle checks the type and
 * reads X, Y, Width and Height on every call. ToRectangleNoTypeCheck prefers an IBounds2 rectangle
 * and otherwise keeps the rectangle in a property named cachedRectangle on the bounds. Every read
 * and write of that property takes the bounds' object lock. The intersection and containment tests
 * all use the cached path.
 */
using System;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.Interaction.Framework;
using System.Diagnostics.CodeAnalysis;

namespace Tobii.EyeX.Framework
{
    public static class IBoundsExtensions
    {
        private const string CachedRectangle = "cachedRectangle";

        public static Rectangle ToRectangle(this IBounds bounds)
        {
            // A null bounds raises ArgumentException naming the parameter, not
            // ArgumentNullException.
            if (bounds == null)
            {
                throw new ArgumentException("Bounds is null.", nameof(bounds));
            }

            if (bounds.BoundsType != BoundsType.Rectangle)
            {
                throw new ArgumentException("Invalid bounds type.", nameof(bounds));
            }

            IPropertyBag data = bounds.Data;

            return new Rectangle(
                x: data.GetValueLean<double>("X"),
                y: data.GetValueLean<double>("Y"),
                width: data.GetValueLean<double>("Width"),
                height: data.GetValueLean<double>("Height"));
        }

        public static Rectangle ToRectangleNoTypeCheck(this IBounds bounds)
        {
            // No BoundsType check happens here, so any bounds without IBounds2 is read through the
            // same four keys.
            IBounds2 typedBounds = bounds as IBounds2;
            if (typedBounds != null)
            {
                return typedBounds.Rectangle;
            }

            // The lock makes the lookup and the creation one step, so two threads cannot both
            // create the property. Once cached, the rectangle is returned without rereading X, Y,
            // Width or Height, and the public CacheRectangle overload replaces it.
            lock (bounds.GetObjectLock())
            {
                if (bounds.TryGetProperty(CachedRectangle, out IProperty rectProp))
                {
                    return (Rectangle)rectProp.Value;
                }
                else
                {
                    return CacheRectangle(bounds);
                }
            }
        }

        /// <summary>
        /// Called only while the caller holds the bounds' object lock.
        /// </summary>
        private static Rectangle CacheRectangle(this IBounds bounds)
        {
            IPropertyBag data = bounds.Data;

            double x = data.GetValueLean<double>("X");
            double y = data.GetValueLean<double>("Y");
            double width = data.GetValueLean<double>("Width");
            double height = data.GetValueLean<double>("Height");
            Rectangle rect = new Rectangle(x, y, width, height);
            bounds.CreateProperty(CachedRectangle, rect, "volatile");
            return rect;
        }

        public static void CacheRectangle(this IBounds bounds, Rectangle rect, bool checkForCachedRectangle)
        {
            lock (bounds.GetObjectLock())
            {
                // With checkForCachedRectangle true, an existing property is updated in place and
                // one is created only when missing. With false, a new property is created without
                // looking.
                if (checkForCachedRectangle && bounds.TryGetProperty(CachedRectangle, out IProperty prop))
                {
                    prop.Value = rect;
                }
                else
                {
                    bounds.CreateProperty(CachedRectangle, rect, "volatile");
                }
            }
        }

        public static bool IntersectsWith(this IInteractor interactor, Rectangle rectangle)
        {
            IBounds b = interactor.Bounds;

            switch (b.BoundsType)
            {
                // b is an empty bounding box if pInteractor is NULL, if pBoundingBox is not
                // empty, then this object is only a part of the interactor and has no explicit
                // size or shape (so should not intersect with anything)
                case BoundsType.None:
                    // Bounds of type None intersect only an empty rectangle.
                    return rectangle.IsEmpty;

                case BoundsType.Rectangle:
                    return b.ToRectangleNoTypeCheck().IntersectsWith(rectangle);

                default:
                    throw new ArgumentException("Invalid bounds type.", nameof(interactor));
            }
        }

        public static bool IntersectsWith(this IInteractor interactor, IBounds queryBounds)
        {
            IBounds b = interactor.Bounds;

            BoundsType boundsType = b.BoundsType;
            BoundsType queryBoundsType = queryBounds.BoundsType;

            switch (boundsType)
            {
                // b is an empty bounding box if pInteractor is NULL, if pBoundingBox is not
                // empty, then this object is only a part of the interactor and has no explicit
                // size or shape (so should not intersect with anything)
                case BoundsType.None:
                    // None with None gives true, and None with any other query type gives false.
                    // Rectangle with None gives false, and Rectangle with Rectangle compares the
                    // cached rectangles. Every other pair throws.
                    return queryBoundsType == BoundsType.None;

                case BoundsType.Rectangle:
                    if (queryBoundsType == BoundsType.None)
                    {
                        return false;
                    }

                    if (queryBoundsType == BoundsType.Rectangle)
                    {
                        return b.ToRectangleNoTypeCheck().IntersectsWith(queryBounds.ToRectangleNoTypeCheck());
                    }

                    throw new ArgumentException("Invalid bounds type.", nameof(interactor));

                default:
                    throw new ArgumentException("Invalid bounds type.", nameof(interactor));
            }
        }

        public static bool Contains(this IInteractor interactor, Vector2 point)
        {
            IBounds bounds = interactor.Bounds;
            switch (bounds.BoundsType)
            {
                case BoundsType.Rectangle:
                    // Only rectangle bounds can contain a point, and every other bounds type gives
                    // false rather than throwing.
                    return bounds.ToRectangleNoTypeCheck().Contains(point);
            }

            return false;
        }
    }
}
