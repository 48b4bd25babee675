namespace Tobii.EyeX.Common.Configuration
{
    /// <summary>
    ///     A class that describes a Windows version by major, minor and "service pack".
    /// </summary>
    public class WindowsVersion
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="WindowsVersion" /> class.
        /// </summary>
        /// <remarks>
        ///     Please note that x64/x86 is not considered.
        /// </remarks>
        private WindowsVersion(int major, int minor, short servicePack)
        {
            // Instances come only from the static properties, so each value is one of the five
            // fixed combinations.
            this.Major = major;
            this.Minor = minor;
            this.ServicePack = servicePack;
        }

        /// <summary>
        ///     Gets a WindowsVersion instance describing Windows 7 (Without any service pack).
        /// </summary>
        public static WindowsVersion Windows7
        {
            get
            {
                // 6.1 with service pack 0; with "or higher" checks this matches any Windows 7
                // install.
                return new WindowsVersion(6, 1, 0);
            }
        }

        /// <summary>
        ///     Gets a WindowsVersion instance describing Windows 7, service pack 1.
        /// </summary>
        public static WindowsVersion Windows7SP1
        {
            get
            {
                // Differs from Windows7 only by service pack, so these checks can tell the two
                // apart.
                return new WindowsVersion(6, 1, 1);
            }
        }

        /// <summary>
        ///     Gets a WindowsVersion instance describing Windows 8.
        /// </summary>
        /// <remarks>This version does not have any service packs (Service pack is 0)</remarks>
        public static WindowsVersion Windows8
        {
            get
            {
                return new WindowsVersion(6, 2, 0);
            }
        }

        /// <summary>
        ///     Gets a WindowsVersion instance describing Windows 8.1.
        /// </summary>
        /// <remarks>This version does not have any service packs (Service pack is 0)</remarks>
        public static WindowsVersion Windows8Point1
        {
            get
            {
                return new WindowsVersion(6, 3, 0);
            }
        }

        /// <summary>
        ///     Gets a WindowsVersion instance describing Windows 10.
        /// </summary>
        /// <remarks>
        ///     Please note that Windows 10 uses major 10 but still version 6.4 Also please note that Windows 10 does not have any
        ///     service packs (Service pack is 0)
        /// </remarks>
        public static WindowsVersion Windows10
        {
            get
            {
                // Described as 6.4, not 10.0, so the check passes on a system reporting either
                // number, because both are at least 6.4.
                return new WindowsVersion(6, 4, 0);
            }
        }

        /// <summary>
        ///     Gets the major version number.
        /// </summary>
        public int Major { get; private set; }

        /// <summary>
        ///     Gets the minor version number.
        /// </summary>
        public int Minor { get; private set; }

        /// <summary>
        ///     Gets the service pack number.
        /// </summary>
        public short ServicePack { get; private set; }
    }
}
