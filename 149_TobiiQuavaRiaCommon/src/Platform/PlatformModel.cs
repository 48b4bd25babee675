/*
 * Hardware models a platform can be, or NotApplicable.
 */
namespace Tobii.QuavaRia.Common.Platform
{
    public enum PlatformModel
    {
        NotApplicable,
        C8,
        C12,
        C15,
        PcEye,
        I12,
        I15,
        PcEye2
    }
}
