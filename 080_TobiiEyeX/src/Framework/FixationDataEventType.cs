/*
 * Marks a fixation sample as begin, end or ongoing data, numbered 1 to 3.
 */
namespace Tobii.EyeX.Framework
{
    [System.CLSCompliant(true)]
    public enum FixationDataEventType
    {
        Begin = 1,

        End = 2,

        Data = 3
    }
}
