/*
 * Holds one device path reported by the native layer, and ToString returns that path.
 */
namespace VCamInterfaceWrapper
{
    public class DeviceInfo
    {
        public string Path { get; private set; }
        public DeviceInfo(string path)
        {
            Path = path;
        }

        public override string ToString()
        {
            return Path;
        }
    }
}
