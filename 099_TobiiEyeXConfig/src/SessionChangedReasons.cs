/*
 * Names two session-change reasons with fixed numbers: Lock 0, Unlock 1.
 */
namespace Tobii.EyeX.Config
{
    public enum SessionChangedReasons
    {
        Lock = 0,
        Unlock = 1
    }
}
