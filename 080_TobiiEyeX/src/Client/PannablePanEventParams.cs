/*
 * Reports a pan as separate X and Y velocity components.
 */
namespace Tobii.EyeX.Client
{
    public struct PannablePanEventParams
    {
        public double PanVelocityX;
        public double PanVelocityY;
    }
}
