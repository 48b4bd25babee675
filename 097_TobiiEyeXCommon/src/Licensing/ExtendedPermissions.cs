using System;

namespace Tobii.EyeX.Common.Licensing
{
    /// <summary>
    /// Rights beyond the plain use of the engine that an application's licence may grant; none by default.
    /// </summary>
    [Flags]
    public enum ExtendedPermissions : ulong
    {
        None = 0,
        WebCollectStatistics = 1
    }
}
