/*
 * Carries a single int flag reporting whether hands-free panning is enabled.
 */
namespace Tobii.EyeX.Client
{
    public struct PannableHandsFreeEventParams
    {
        public int HandsFreeEnabled;
    }
}
