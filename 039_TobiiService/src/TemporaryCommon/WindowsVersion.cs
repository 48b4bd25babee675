/*
 * Holds a major version, minor version and service pack number that are read-only from outside the
 * class. The constructor is private, so instances come only from the named static properties.
 */
using System;

#pragma warning disable CA1034 // Nested types should not be visible

namespace Tobii.Service.TemporaryCommon
{
    public class WindowsVersion
    {
        private WindowsVersion(int major, int minor, Int16 servicePack)
        {
            Major = major;
            Minor = minor;
            ServicePack = servicePack;
        }

        /// <summary>
        /// Each read of a property builds a new instance, so two reads of the same property are
        /// never reference-equal.
        /// </summary>
        public static WindowsVersion Windows7 => new WindowsVersion(6, 1, 0);

        public static WindowsVersion Windows7SP1 => new WindowsVersion(6, 1, 1);

        public static WindowsVersion Windows8 => new WindowsVersion(6, 2, 0);

        public static WindowsVersion Windows8Point1 => new WindowsVersion(6, 3, 0);

        public static WindowsVersion Windows10 => new WindowsVersion(6, 4, 0);

        public int Major { get; private set; }
        public int Minor { get; private set; }
        public Int16 ServicePack { get; private set; }
    }
}
