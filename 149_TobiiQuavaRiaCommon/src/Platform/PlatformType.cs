/*
 * Kinds of hardware platform, from a generic PC to specific device series.
 */
namespace Tobii.QuavaRia.Common.Platform
{
    public enum PlatformType
    {
        GenericPc,
        TobiiCSeries,
        TobiiP10,
        Tobii1750,
        TobiiISeries,
    }
}
