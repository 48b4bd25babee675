namespace Tobii.GazeViewer.Visualization
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// Names of a visualisation: what it shows and when, for the window, the frame header and the
    /// suggested file name.
    /// </summary>
    public static class VisualizationNameProvider
    {
        public static string GenerateTimeString(DateTime time)
        {
            return time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The visible layers joined by " + ", or the screen capture text when none is visible.
        /// </summary>
        public static string GenerateDescriptionString(bool heatmapVisible, bool gazePlotVisible, string heatmapText, string gazePlotText, string screenCaptureText)
        {
            var layers = new List<string>();
            if (heatmapVisible)
            {
                layers.Add(heatmapText);
            }

            if (gazePlotVisible)
            {
                layers.Add(gazePlotText);
            }

            return layers.Count == 0 ? screenCaptureText : string.Join(" + ", layers);
        }

        /// <summary>
        /// The description and the time, usable as a file name (no extension).
        /// </summary>
        public static string GenerateCompositeFileNameString(bool heatmapVisible, bool gazePlotVisible, string heatmapText, string gazePlotText, DateTime time, string screenCaptureText)
        {
            return GenerateDescriptionString(heatmapVisible, gazePlotVisible, heatmapText, gazePlotText, screenCaptureText) + " " + time.ToString("yyyy-MM-dd HH.mm.ss", CultureInfo.InvariantCulture);
        }
    }
}
