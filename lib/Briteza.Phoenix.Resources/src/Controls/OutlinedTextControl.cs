using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace Briteza.Phoenix.Resources.Controls
{
    /// <summary>
    /// Centred text drawn with an outline, readable on any background.
    /// </summary>
    public class OutlinedTextControl : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text), typeof(string), typeof(OutlinedTextControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        private static readonly Pen Outline = new(Brushes.Black, 2);

        public string Text
        {
            get => (string) GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (string.IsNullOrEmpty(Text))
                return;

            var text = new FormattedText(Text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), 24,
                                         Brushes.White, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            var origin = new Point((ActualWidth - text.Width) / 2, (ActualHeight - text.Height) / 2);
            drawingContext.DrawGeometry(Brushes.White, Outline, text.BuildGeometry(origin));
        }
    }
}
