/*
 * Maps screen coordinates into fractions of the screen bounds. The bounds are copied once when the
 * object is built, so Initialize must be called again when they change.
 */
using System.Windows;

namespace Tobii.EyeX.Interaction.Modules.KeyboardLight
{
    public class NormalizeFromScreen
    {
        private readonly IScreenInfo _screenBoundsProvider;
        private double _horizontal;
        private double _vertical;
        private double _x;
        private double _y;

        public NormalizeFromScreen(IScreenInfo screenInfo)
        {
            _screenBoundsProvider = screenInfo;
            // Caches the bounds right away, so Normalize works directly after construction.
            Initialize();
        }

        public void Initialize()
        {
            _horizontal = _screenBoundsProvider.Bounds.Width;
            _vertical = _screenBoundsProvider.Bounds.Height;
            _x = _screenBoundsProvider.Bounds.X;
            _y = _screenBoundsProvider.Bounds.Y;
        }

        public Point Normalize(Point point)
        {
            return new Point(
                NormalizedX(point.X),
                NormalizedY(point.Y)
                );
        }

        public double NormalizedX(double x)
        {
            // Example: X = 100 and width = 1920 turn x = 1060 into (1060 - 100) / 1920 = 0.5.
            // Points outside the bounds give values below 0 or above 1, and a zero width gives
            // infinity or NaN.
            return (x - _x) / _horizontal;
        }

        public double NormalizedY(double y)
        {
            return (y - _y) / _vertical;
        }
    }
}
