/*
 * Panel that arranges every child into one centred rectangle with a fixed width-to-height ratio,
 * the largest that fits the final size.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tobii.EyeX.Diagnostics.Presentation
{
    public class FixedAspectRatioPanel : Panel
    {
        public static readonly DependencyProperty AspectRatioProperty =
            DependencyProperty.Register("AspectRatio", typeof (double), typeof (FixedAspectRatioPanel), new FrameworkPropertyMetadata(1.0d, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public double AspectRatio
        {
            get { return (double) GetValue(AspectRatioProperty); }
            set { SetValue(AspectRatioProperty, value); }
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var aspectRatio = AspectRatio;
            // Width is capped by height times ratio. For example, ratio 2 and a 500 by 200 final
            // size gives width min(500, 400) = 400 and height 200, placed at x 50, y 0.
            var targetWidth = System.Math.Min(finalSize.Width, aspectRatio * finalSize.Height);
            var targetHeight = targetWidth / aspectRatio;
            var targetRect = new Rect((finalSize.Width - targetWidth) / 2d, (finalSize.Height - targetHeight) / 2d, targetWidth, targetHeight);

            foreach (UIElement child in InternalChildren)
            {
                child.Arrange(targetRect);
            }

            return finalSize;
        }
    }
}
