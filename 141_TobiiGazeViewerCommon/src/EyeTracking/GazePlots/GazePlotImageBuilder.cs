/*
 * Renders an enumerated gaze plot as a frozen WPF DrawingImage. Lines join consecutive fixations,
 * circles sized by fixation length mark each one, and each circle carries its number in a font
 * shrunk to fit. Font size, line thickness and marker size limits come from the settings store and
 * the scale factor, and the marker limits are fractions of the plot height.
 * StopGeneratingGazePlotImage sets a flag that the drawing loops check, which makes GenerateImage
 * return null early.
 */
namespace Tobii.GazeViewer.Common.EyeTracking.GazePlots
{
	using System.Globalization;
	using System.Windows;
	using System.Windows.Media;

	using Tobii.GazeViewer.Common.Settings;

    public class GazePlotImageBuilder
    {
        public const byte TransparentValue = 160;

        /// <summary>
        /// Set by StopGeneratingGazePlotImage, checked inside both drawing loops, and cleared on
        /// entry and on abort.
        /// </summary>
        private bool _stop;

		public GazePlotImageBuilder(ISettingsStore settingsStore, float scaleFactor)
		{
			// Starting size for each fixation number, which may be shrunk per marker.
			this.FontSize = settingsStore.GetValueOrDefault<int>(GazeViewerSettings.GazePlotFontSize) * scaleFactor;
            this.LineThickness = 2 * scaleFactor;
            this.Opacity = 255;
			this.MinimumFixationSizeAsFractionOfHeight = settingsStore.GetValueOrDefault<float>(GazeViewerSettings.GazePlotMinimumFixationSizeAsFractionOfHeight);
			this.MaximumFixationSizeAsFractionOfHeight = settingsStore.GetValueOrDefault<float>(GazeViewerSettings.GazePlotMaximumFixationSizeAsFractionOfHeight);
		}

        public float FontSize { get; private set; }

        public float LineThickness { get; private set; }

        public float MinimumFixationSizeAsFractionOfHeight { get; set; }

        public float MaximumFixationSizeAsFractionOfHeight { get; set; }

        public byte Opacity { get; set; }

        public ImageSource GenerateImage(IGazePlotCollection gazePlot)
        {
            // Cleared first, so a stop requested before this call does not abort it.
            this._stop = false;

            if (gazePlot == null)
            {
                return null;
            }

            var maximumFixationSizeInPixels = gazePlot.Height * this.MaximumFixationSizeAsFractionOfHeight;
            var minimumFixationSizeInPixels = gazePlot.Height * this.MinimumFixationSizeAsFractionOfHeight;
            // A zero maximum leaves nothing to scale marker sizes against, so no image is
            // produced; this covers a range holding no fixation.
            if (gazePlot.MaximumFixationLength == 0)
            {
                return null;
            }

            var image = new DrawingGroup();
            var lineImage = new DrawingGroup();
            var markerImage = new DrawingGroup();
            var lineBrush = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            var bodyBrush = new SolidColorBrush(Color.FromArgb(this.Opacity, 0, 158, 226));

            Point? previousPoint = null;

            foreach (var fixation in gazePlot)
            {
                if (this._stop)
                {
                    this._stop = false;
                    return null;
                }

                var x = fixation.X;
                var y = fixation.Y;
                var location = new Point(x, y);
                var relativeFixationLength = fixation.Length / (double)gazePlot.MaximumFixationLength;
                // The diameter grows linearly from the minimum to the maximum: with height 1000
                // and fractions 0.02 and 0.1, a fixation half as long as the longest gets 20 + 80
                // × 0.5 = 60 pixels.
                var relativeFixationSize = (float)((maximumFixationSizeInPixels - minimumFixationSizeInPixels) * relativeFixationLength + minimumFixationSizeInPixels);

                if (previousPoint.HasValue)
                {
                    var line = new LineGeometry(previousPoint.Value, location);
                    var lineDrawing = new GeometryDrawing(bodyBrush, new Pen(bodyBrush, this.LineThickness), line);
                    lineImage.Children.Add(lineDrawing);
                }

                previousPoint = location;

                // Radii are half the diameter, 30 pixels in the example above.
                var marker = new EllipseGeometry(location, relativeFixationSize / 2.0f, relativeFixationSize / 2.0f);
                var markerDrawing = new GeometryDrawing(bodyBrush, new Pen(lineBrush, this.LineThickness), marker);

                markerImage.Children.Add(markerDrawing);

                // Draw counter
                var fixationCounterString = fixation.Number.ToString(CultureInfo.InvariantCulture);
                var fontSize = this.FontSize;

                var typeface = new Typeface("Segoe UI");
                var formattedText = new FormattedText(fixationCounterString, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, typeface, fontSize, lineBrush)
				{
					Trimming = TextTrimming.None
				};
				
                // Resize font to make sure the number fits into the fixation marker.
				while ((formattedText.Width > relativeFixationSize - 5 || formattedText.Height > relativeFixationSize - 5) && fontSize > 1)
                {
                    if (this._stop)
                    {
                        this._stop = false;
                        return null;
                    }
                    
                    // Shrinks one point at a time until the text fits within the diameter less 5
                    // pixels in both directions, stopping at size 1 even if it still does not fit.
                    fontSize = fontSize - 1;
                    formattedText.SetFontSize(fontSize);
                }

                // Centered alignment makes the geometry's x origin the middle of the text, so
                // passing location.X centers the number horizontally.
                formattedText.TextAlignment = TextAlignment.Center;
                var textDrawing = new GeometryDrawing(
                    lineBrush, 
                    new Pen(lineBrush, 1.0),
                    formattedText.BuildGeometry(
                        new Point(
                            location.X, 
                            location.Y - formattedText.Height / 2.0 + formattedText.OverhangAfter / 2.0))); // Center text vertically in marker.
                markerImage.Children.Add(textDrawing);
            }

            var backgroundBrush = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0)); // Transparent
            // The clip and the transparent fill both cover the full plot, so the drawing spans the
            // plot rectangle wherever the markers lie, and parts of markers outside it are cut
            // off.
            var clip = new RectangleGeometry(new Rect(new Point(), new Point(gazePlot.Width, gazePlot.Height)));

            // The line group is added before the markers, so the markers are drawn over the lines.
            image.Children.Add(lineImage);
            image.Children.Add(markerImage);
            
            // Do not forget to fill the gaze plot with a transparent brush.
            image.Children.Add(new GeometryDrawing(backgroundBrush, new Pen(backgroundBrush, 0.0), clip));
            image.ClipGeometry = clip;
            // Freezing makes the drawing read-only and usable from threads other than the one that
            // built it.
            image.Freeze();
            
            return new DrawingImage(image);
        }

        public void StopGeneratingGazePlotImage()
        {
            this._stop = true;
        }
    }
}
