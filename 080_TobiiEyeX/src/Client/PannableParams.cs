/*
 * Configures panning with an int hands-free switch, a profile, a peak velocity and flags for the
 * allowed directions.
 */
namespace Tobii.EyeX.Client
{
    using Tobii.EyeX.Framework;

    public struct PannableParams
    {
        public int IsHandsFreeEnabled;
        public PanningProfile Profile;
        public double PeakVelocity;
        public PanDirection PanDirectionsAvailable;
    }
}
