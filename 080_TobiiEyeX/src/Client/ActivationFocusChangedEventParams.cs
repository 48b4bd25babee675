/*
 * Reports two int-valued focus states for an activation focus change event.
 */
namespace Tobii.EyeX.Client
{
    public struct ActivationFocusChangedEventParams
    {
        public int HasTentativeActivationFocus;
        public int HasActivationFocus;
    }
}
