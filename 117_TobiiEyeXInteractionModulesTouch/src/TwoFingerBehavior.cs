/*
 * Two-finger behavior kinds, with Unknown as 0 and therefore the default, plus two scroll types.
 */
namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
    public enum TwoFingerBehavior
    {
        Unknown,
        Scroll,
        Pinch
    }

    public enum ScrollType
    {
        VerticalHorizontal,
        Radial
    }
}
