namespace Tobii.GazeViewer.Common.DisplayAreaHandling
{
    using System.Windows;

    public static class CursorUtils
    {
        /// <summary>
        /// The mouse cursor's position on the desktop, in pixels.
        /// </summary>
        public static Point CurrentCursorPosition()
        {
            var position = System.Windows.Forms.Cursor.Position;
            return new Point(position.X, position.Y);
        }

        /// <summary>
        /// A desktop point in pixels, in device independent units.
        /// </summary>
        public static DiuPoint ToDiuPoint(this Point pixelPoint)
        {
            var converter = new DiuConverter();
            return new DiuPoint(converter.ConvertPixelToDiu(pixelPoint.X), converter.ConvertPixelToDiu(pixelPoint.Y));
        }
    }
}
