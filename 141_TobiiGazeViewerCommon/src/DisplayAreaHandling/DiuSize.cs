using System.Globalization;

namespace Tobii.GazeViewer.Common.DisplayAreaHandling
{
    /// <summary>
    /// This class implements a size object that handles values according to the logical device independent coordinate space
    /// </summary>
    public class DiuSize
    {
        /// <summary>
        /// DiuSize constructor
        /// </summary>
        public DiuSize(double width, double height)
        {
            // Values are stored without range checks and cannot change after construction.
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Returns the DIU width value
        /// </summary>
        public double Width { get; private set; }

        /// <summary>
        /// Returns the DIU height value
        /// </summary>
        public double Height { get; private set; }

        public override string ToString()
        {
            // Width;Height in invariant culture, e.g. "300;200".
            return string.Format(CultureInfo.InvariantCulture, "{0};{1}", Width, Height);
        }
    }
}
