namespace Tobii.EyeX.Interaction.TemporaryCommon
{
    /// <summary>
    /// Represents a version of the Windows operating system.
    /// </summary>
    public class WindowsVersion
    {
        /// <summary>
        /// The build number is optional and defaults to zero, and the service pack is a short.
        /// </summary>
        public WindowsVersion(int major, int minor, short servicePack, int buildNumber = 0)
        {
            Major = major;
            Minor = minor;
            // BuildNumber is get-only, while the other properties have private setters; all four
            // are set only here.
            BuildNumber = buildNumber;
            ServicePack = servicePack;
        }

        public static WindowsVersion Windows7 => new WindowsVersion(6, 1, 0);
        public static WindowsVersion Windows7SP1 => new WindowsVersion(6, 1, 1);
        public static WindowsVersion Windows8 => new WindowsVersion(6, 2, 0);
        public static WindowsVersion Windows8Point1 => new WindowsVersion(6, 3, 0);
        public static WindowsVersion Windows10 => new WindowsVersion(6, 4, 0);

        /// <summary>
        /// The major version number of the operation system.
        /// </summary>
        public int Major { get; private set; }
        /// <summary>
        /// The minor version number of the operation system.
        /// </summary>
        public int Minor { get; private set; }
        /// <summary>
        /// The build number of the operation system.
        /// </summary>
        public int BuildNumber { get; }
        /// <summary>
        /// The service pack version of the operation system.
        /// </summary>
        public short ServicePack { get; private set; }
    }
}
