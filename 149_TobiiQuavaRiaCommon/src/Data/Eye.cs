/*
 * Which eye or eyes are tracked or detected, including none and one-eyed.
 */
namespace Tobii.QuavaRia.Common.Data
{
    public enum Eye
    {
        Both,
        Right,
        Left,
        OneEyed,
        None
    }
}
