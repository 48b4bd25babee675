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
