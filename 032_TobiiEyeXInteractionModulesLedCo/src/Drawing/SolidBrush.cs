/*
 * A brush that returns its one colour for every point and bounds. The overload without arguments
 * gives that colour without needing a position.
 */
namespace Tobii.EyeX.Interaction.Modules.LedControl.Drawing
{
    public class SolidBrush : ISolidBrush, IBrush
    {
        private readonly Color _color;

        public SolidBrush(Color color)
        {
            _color = color;
        }

        public Color GetColor(Bounds bounds, Vector2 point)
        {
            return _color;
        }

        public Color GetColor()
        {
            return _color;
        }
    }
}
