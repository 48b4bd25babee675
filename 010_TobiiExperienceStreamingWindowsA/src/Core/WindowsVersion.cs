/*
 * Holds a Windows version as major, minor, service pack and build, set only in the constructor.
 * EnvironmentHelper compares these fields in that order, and build defaults to 0.
 */
namespace Tobii.Experience.Streaming.WindowsAdapter.Core
{
    public class WindowsVersion
    {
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

        public int BuildNumber { get; }
    }
}
