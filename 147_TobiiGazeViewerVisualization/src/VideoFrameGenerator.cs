/*
 * Renders a single video frame off-screen: a header bar with a localized profile label and a
 * timestamp above a panel that stacks the screenshot, heatmap and gaze plot images. The layout is
 * sized by hand, drawn into a 96-DPI bitmap and wrapped in a JPEG encoder;
 * GetBytesFromVideoFrameEncoder turns that encoder into bytes. Both public methods log failures
 * and return null rather than throwing.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Tobii.GazeViewer.Common;
using ZalreRia.SharedComponents.Localization;
using ZalreRia.SharedComponents.Logging;

namespace Tobii.GazeViewer.Visualization
{
    public class VideoFrameGenerator
    {
        private readonly LocalizedResourceManager _localizedResourceManager;
        public VideoFrameGenerator(LocalizedResourceManager localizedResourceManager)
        {
            _localizedResourceManager = localizedResourceManager;
        }

        /// <summary>
        /// Localized label text, looked up again on each access; it is shown before the profile
        /// value in the header.
        /// </summary>
        private String Profile { get { return _localizedResourceManager.GetTranslation("Visualization.Profile"); } }

        /// <summary>
        /// The output is scaleToSize.Width wide and scaleToSize.Height + headerHeight tall. The
        /// heatmap and gaze plot layers are optional; a null one is left out of the panel.
        /// </summary>
        public BitmapEncoder CreateVideoFrameAsEncoder(ImageSource screenshot, ImageSource heatmap, ImageSource gazePlot, string profile, DateTime imageTime, Size scaleToSize, int headerHeight)
        {
            try
            {
                Grid headerBar = CreateHeaderBar(profile, imageTime, headerHeight);

                // Children of a Grid share a single cell and later ones are drawn on top, so the
                // order is screenshot, then heatmap, then gaze plot.
                var contentPanel = new Grid
                                   {
                                       Background = Brushes.Green
                                   };
                RenderOptions.SetBitmapScalingMode(contentPanel, BitmapScalingMode.HighQuality);

                // Note that the screen capture may not exactly match the aspect ratio of what is displayed on screen, if 
                // that is the case, the image will be stretched.
                var screenshotView = new Image
                                     {
                                         Source = screenshot,
                                         VerticalAlignment = VerticalAlignment.Top,
                                         HorizontalAlignment = HorizontalAlignment.Center,
                                         Stretch = Stretch.Fill,
                                     };
                contentPanel.Children.Add(screenshotView);

                var heatmapView = new Image
                                  {
                                      VerticalAlignment = VerticalAlignment.Top,
                                      HorizontalAlignment = HorizontalAlignment.Center,
                                      Stretch = Stretch.Fill,
                                  };
                if (heatmap != null)
                {
                    heatmapView.Source = heatmap;
                    contentPanel.Children.Add(heatmapView);
                }

                var gazePlotView = new Image
                                   {
                                       VerticalAlignment = VerticalAlignment.Top,
                                       HorizontalAlignment = HorizontalAlignment.Center,
                                       Stretch = Stretch.Fill,
                                   };
                if (gazePlot != null)
                {
                    gazePlotView.Source = gazePlot;
                    contentPanel.Children.Add(gazePlotView);
                }

                // The header is added on top of the content size; e.g. 1280×720 with a 40-pixel
                // header renders 1280×760.
                var size = new Size(scaleToSize.Width, scaleToSize.Height + headerHeight);

                var dockPanel = new DockPanel
                                {
                                    Width = size.Width,
                                    Height = size.Height,
                                };
                if (headerBar != null)
                {
                    DockPanel.SetDock(headerBar, Dock.Top);
                    dockPanel.Children.Add(headerBar);
                }
                dockPanel.Children.Add(contentPanel);

                // Pixel dimensions are truncated from the double sizes by the int casts.
                var renderTargetBitmap = new RenderTargetBitmap((int)size.Width, (int)size.Height, 96, 96, PixelFormats.Default);

                // The elements are not in any visual tree, so no layout pass runs by itself;
                // without these Measure and Arrange calls the panels would keep zero size and
                // render nothing.
                contentPanel.Measure(size);
                dockPanel.Measure(size);
                contentPanel.Arrange(new Rect(0, 0, size.Width, size.Height));
                dockPanel.Arrange(new Rect(0, 0, size.Width, size.Height));

                contentPanel.UpdateLayout();
                dockPanel.UpdateLayout();

                renderTargetBitmap.Render(dockPanel);
                // Freezing makes the bitmap immutable, so it can be read from other threads.
                renderTargetBitmap.Freeze();

                // Quality 100 is the top of the JPEG encoder's 1–100 range.
                var imageEncoder = new JpegBitmapEncoder();
                imageEncoder.QualityLevel = 100;
                imageEncoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));

                // Clearing the sources detaches the caller's images from the discarded elements;
                // the encoder keeps only the rendered bitmap.
                screenshotView.Source = null;
                heatmapView.Source = null;
                gazePlotView.Source = null;

                return imageEncoder;
            }
            catch (Exception ex)
            {
                Log.Error("Could not create video frame encoder.", ex);
                return null;
            }
        }

        /// <summary>
        /// Returns null for a null encoder or a failed save; otherwise it returns the encoded image
        /// as a new array copied from the memory stream.
        /// </summary>
        public byte[] GetBytesFromVideoFrameEncoder(BitmapEncoder encoder)
        {
            if (encoder == null)
            {
                return null;
            }
            try
            {
                byte[] buffer;
                using (var ms = new MemoryStream())
                {
                    encoder.Save(ms);
                    buffer = ms.ToArray();
                }
                return buffer;
            }
            catch (Exception ex)
            {
                Log.Error("Could not convert the image encoder to bytes.", ex);
            }
            return null;
        }

        /// <summary>
        /// All texts go into one TextBlock as consecutive runs; the Viewbox scales that block to
        /// fit the space it is given, so long text shrinks instead of being clipped.
        /// </summary>
        static Viewbox CreateWrapPanel(HorizontalAlignment alignment, Brush foreground, Brush background, params string[] texts)
        {
            var viewbox = new Viewbox{ HorizontalAlignment = alignment, VerticalAlignment = VerticalAlignment.Center};
            var txt = new TextBlock { Foreground = foreground, Background = background, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 4, 0) };
            foreach (var text in texts)
            {
                txt.Inlines.Add(new Run(text));
            }
            viewbox.Child = txt;
            return viewbox;
        }

        /// <summary>
        /// Builds a dark bar of fixed height with three star-sized columns. Column 0 stays empty,
        /// column 1 holds the centered profile label and column 2 holds the right-aligned time
        /// text.
        /// </summary>
        private Grid CreateHeaderBar(string profile, DateTime imageTime, int headerHeight)
        {
            var backgroundBrush = new SolidColorBrush(Color.FromArgb(255, 62, 58, 62));
            var foregroundBrush = new SolidColorBrush(Color.FromArgb(255, 243, 243, 243));
            var headerBar = new Grid
                {
                    Height = headerHeight,
                    Background = backgroundBrush,
                    ColumnDefinitions =
                        {
                            new ColumnDefinition{ SharedSizeGroup = "A"},
                            new ColumnDefinition{ SharedSizeGroup = "A"},
                            new ColumnDefinition{ SharedSizeGroup = "A"},
                        }
                };

            // The label and the profile value are separate runs joined by a single space.
            var centerBarLeft = CreateWrapPanel(HorizontalAlignment.Center, foregroundBrush, backgroundBrush, Profile, " " + profile);
            var rightSide = CreateWrapPanel(HorizontalAlignment.Right, foregroundBrush, backgroundBrush, VisualizationNameProvider.GenerateTimeString(imageTime));


            Grid.SetColumn(centerBarLeft, 1);
            Grid.SetColumn(rightSide, 2);

            headerBar.Children.Add(centerBarLeft);
            headerBar.Children.Add(rightSide);

            return headerBar;
        }
    }
}
