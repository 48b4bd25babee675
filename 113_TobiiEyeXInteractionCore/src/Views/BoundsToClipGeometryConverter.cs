/*
 * Builds the clip geometry for a highlight. The geometry is a large rectangle around the widget,
 * with a hole covering the widget's inner area and every interaction rectangle, so clipped content
 * shows only outside those areas. Global interaction rectangles are first shifted into widget
 * coordinates. The widget box is then shrunk by its margins, and the result is either background
 * minus widget or background minus the union of widget and interactors. The binding must supply a
 * Rect, a Thickness and a List<Rectangle>, in that order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Core.Views
{
    public class BoundsToClipGeometryConverter : IMultiValueConverter
    {
        /// <summary>
        /// Every rectangle, widget and interactors alike, is shifted by the same 1.5 in both axes,
        /// so they stay aligned with each other.
        /// </summary>
        private const double PlacementOffset = 1.5; // Translation to center the highlight
        private const double MarginOffset = 3.5; // The space between the widget and the highlight
        /// <summary>
        /// The background extends 200 units past the widget on every side, so the frame left after
        /// the hole is cut covers anything drawn near the widget.
        /// </summary>
        private const int BigInflationSize = 200; // Excessively large inflation amount
        private const int InteractorMinimumSize = 2;

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The casts require exactly these types at these indexes; only the list at index 2 may
            // be null, which means no interactors.
            var widgetBounds = (Rect)values[0];
            var widgetMargin = (Thickness)values[1];
            var interactionRects = (List<Rectangle>)values[2];

            List<RectangleGeometry> interactors = null;
            if (interactionRects != null && interactionRects.Any())
            {
                // Adjust global bounds to widget coordinates, where (0, 0) is (Left, Top)
                interactors = new List<RectangleGeometry>();
                foreach (var rectangle in interactionRects)
                {
                    // The widget's global top-left becomes (0, 0). For example, an interactor at
                    // Left 510 on a widget at Left 500 gets X = 10 + 1.5 = 11.5, and its size is
                    // kept.
                    var widgetCoordinateRect = new Rect(rectangle.Left - widgetBounds.Left + PlacementOffset,
                                                        rectangle.Top - widgetBounds.Top + PlacementOffset,
                                                        rectangle.Width,
                                                        rectangle.Height);
                    interactors.Add(new RectangleGeometry(widgetCoordinateRect));
                }
            }

            // Rect is a value type, so these edits change only the local copy. Example: width 100
            // with left and right margins of 5 gives 100 - 5 - 5 - 3.5 = 86.5.
            widgetBounds.X = PlacementOffset;
            widgetBounds.Y = PlacementOffset;
            widgetBounds.Width = Math.Max(0, widgetBounds.Width - widgetMargin.Right - widgetMargin.Left - MarginOffset);
            widgetBounds.Height = Math.Max(0, widgetBounds.Height - widgetMargin.Top - widgetMargin.Bottom - MarginOffset);
            // If either side ends up under 2, no clip is produced at all, and any interactors
            // gathered above are dropped.
            if (widgetBounds.Width < InteractorMinimumSize || widgetBounds.Height < InteractorMinimumSize)
            {
                // Ignore degenerate geometry
                return null;
            }

            // The copy keeps widgetBounds unchanged. Inflate grows each side by 200, so a box at
            // 1.5 that is 86.5 wide becomes one at -198.5 that is 486.5 wide.
            var backgroundBounds = widgetBounds;
            backgroundBounds.Inflate(BigInflationSize, BigInflationSize);

            // Without interactors, the hole is just the widget's inner box.
            if (interactors == null)
            {
                // No nested interactors
                return new CombinedGeometry(GeometryCombineMode.Exclude,
                                            new RectangleGeometry(backgroundBounds),
                                            new RectangleGeometry(widgetBounds));
            }

            // Calculate the union of the interaction geometries
            var interactorGeometryUnion = new CombinedGeometry(GeometryCombineMode.Union,
                                                               new RectangleGeometry(widgetBounds),
                                                               interactors[0]);
            // The union is seeded with the widget box and the first interactor, and each further
            // interactor wraps the previous result. This gives one nesting level per interactor.
            for (var index = 1; index < interactors.Count; index++)
            {
                interactorGeometryUnion = new CombinedGeometry(GeometryCombineMode.Union,
                                                               interactorGeometryUnion,
                                                               interactors[index]);
            }

            // Interactors that lie partly outside the widget still cut holes, as long as they fall
            // within the inflated background.
            return new CombinedGeometry(GeometryCombineMode.Exclude,
                                        new RectangleGeometry(backgroundBounds),
                                        interactorGeometryUnion);
        }

        /// <summary>
        /// The converter is one-way only, and converting back always throws.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
