/*
 * Carries two int-valued switches for an activatable behavior, stored as int fields rather than
 * bool.
 */
namespace Tobii.EyeX.Client
{
    public struct ActivatableParams
    {
        public int EnableTentativeFocus;
        public int EnableSmallItemDetection;
    }
}
