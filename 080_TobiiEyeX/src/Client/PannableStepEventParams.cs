/*
 * Describes one pan step by X and Y distances and a duration.
 */
namespace Tobii.EyeX.Client
{
    public struct PannableStepEventParams
    {
        public double PanStepX;
        public double PanStepY;
        public double PanStepDuration;
    }
}
