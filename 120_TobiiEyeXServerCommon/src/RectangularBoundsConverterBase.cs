/*
 * Converts rectangular bounds between pixel and millimetre space in place. Bounds exposing a
 * rectangle property are converted directly. Others have their X, Y, Width and Height entries read
 * as doubles, converted as one rectangle, and written back.
 */
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Server.Common
{
    public class RectangularBoundsConverterBase : BoundsConverterBase
    {
        public override BoundsType ConverterFor
        {
            get { return BoundsType.Rectangular; }
        }

        public override void ToMmSpace(IBounds bounds, bool checkForCachedRectangle)
        {
            // If the bounds is of type IBounds2, use the new .NET version of Rectangle.
            if (bounds is IBounds2 bounds2)
            {
                // This path returns early, so the property bag is not touched and no rectangle is
                // cached.
                bounds2.Rectangle = _spaceChanger.ToMmSpace(bounds2.Rectangle);
                return;
            }

            // The values are written back into the same bag that was read, so the caller's bounds
            // object changes.
            IPropertyBag boundsData = bounds.Data;

            double x = boundsData.GetValue<double>("X");
            double y = boundsData.GetValue<double>("Y");
            double width = boundsData.GetValue<double>("Width");
            double height = boundsData.GetValue<double>("Height");
            var rectangle = new Rectangle(x, y, width, height);
            Rectangle rectangleMm = _spaceChanger.ToMmSpace(rectangle);
            boundsData.SetValue("X", rectangleMm.X);
            boundsData.SetValue("Y", rectangleMm.Y);
            boundsData.SetValue("Width", rectangleMm.Width);
            boundsData.SetValue("Height", rectangleMm.Height);
            // Only the millimetre result is cached, using the caller's flag; ToPixelSpace never
            // caches.
            bounds.CacheRectangle(rectangleMm, checkForCachedRectangle);
        }

        public override void ToPixelSpace(IBounds bounds)
        {
            // If the bounds is of type IBounds2, use the new .NET version of Rectangle.
            if (bounds is IBounds2 bounds2)
            {
                bounds2.Rectangle = _spaceChanger.ToPixelSpace(bounds2.Rectangle);
                return;
            }

            // Expects the four entries to already hold millimetre values, such as those ToMmSpace
            // wrote.
            IPropertyBag boundsData = bounds.Data;
            double x = boundsData.GetValue<double>("X");
            double y = boundsData.GetValue<double>("Y");
            double width = boundsData.GetValue<double>("Width");
            double height = boundsData.GetValue<double>("Height");
            var rectangleMm = new Rectangle(x, y, width, height);
            Rectangle rectanglePixels = _spaceChanger.ToPixelSpace(rectangleMm);
            boundsData.SetValue("X", rectanglePixels.X);
            boundsData.SetValue("Y", rectanglePixels.Y);
            boundsData.SetValue("Width", rectanglePixels.Width);
            boundsData.SetValue("Height", rectanglePixels.Height);
        }
    }
}
