/*
 * Bit flags for properties; None is 0 so the other values combine with bitwise OR.
 */
namespace Tobii.EyeX.Client
{
    [System.Flags]
    [System.CLSCompliant(true)]
    public enum PropertyFlags
    {
        None               = 0,
        NonRemoveable      = 1 << 0,
        ManualCloning      = 1 << 1,
    }
}
