/*
 * Maps raw touchpad sensor coordinates onto a 0 to 1 range per axis, using the sensor bounds, and
 * gives their width-to-height ratio.
 */
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
    public class TouchpadGeometryHelper
    {
        private readonly double _minX;
        private readonly double _minY;

        private readonly double _width;
        private readonly double _height;
        private readonly double _aspectRatio;

        public TouchpadGeometryHelper(int minX, int maxX, int minY, int maxY)
        {
            _minX = minX;
            _minY = minY;
            _width = (maxX - minX);
            _height = (maxY - minY);

            _aspectRatio = _width/_height;
        }

        public double AspectRatio
        {
            get { return _aspectRatio; }
        }

        public Vector2 CreateNormalizedPosition(int x, int y)
        {
            // Example: bounds of 1000 to 6000 and an x of 3500 give (3500 - 1000) / 5000 = 0.5;
            // points outside the bounds fall below 0 or above 1.
            return new Vector2((x - _minX)/_width, (y - _minY)/_height);
        }
    }
}
