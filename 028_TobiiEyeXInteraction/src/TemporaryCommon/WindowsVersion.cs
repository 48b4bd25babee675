/*
 * Holds one Windows version as major, minor, service pack and build numbers. EnvironmentHelper
 * compares these fields in that order against the running OS.
 */
using Tobii.EyeX.Interaction.Core.Utils;

namespace Tobii.EyeX.Interaction.TemporaryCommon
{
    /// <summary>
    /// Representation of Windows version number.
    ///     https://msdn.microsoft.com/en-us/library/windows/desktop/ms724832(v=vs.85).aspx -> see "Operating system version number"
    /// </summary>
    public class WindowsVersion
    {
        /// <summary>
        /// The build number defaults to 0 when it is left out.
        /// </summary>
        public WindowsVersion(int major, int minor, short servicePack, int buildNumber = 0)
        {
            Major = major;
            Minor = minor;
            BuildNumber = buildNumber;
            ServicePack = servicePack;
        }

        public int Major { get; private set; }
        public int Minor { get; private set; }
        public short ServicePack { get; private set; }
        /// <summary>
        /// There is no setter at all, so the build number is fixed by the constructor.
        /// </summary>
        public int BuildNumber { get; }
    }
}
