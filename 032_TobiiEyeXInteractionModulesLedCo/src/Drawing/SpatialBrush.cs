/*
 * Base for position-dependent brushes, whose proportional flag decides whether LedGraphics passes
 * LED centres in shape-local or global coordinates.
 */
namespace Tobii.EyeX.Interaction.Modules.LedControl.Drawing
{
    public abstract class SpatialBrush : Brush
    {
        protected SpatialBrush(bool proportional)
        {
            IsProportional = proportional;
        }

        public bool IsProportional { get; }
    }
}
