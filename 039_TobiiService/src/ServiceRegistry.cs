namespace Tobii.Service
{
    /// <summary>
    /// The EULA values of a user, through ServiceRegistryUtil.
    /// </summary>
    internal sealed class ServiceRegistry : IServiceRegistry
    {
        public string ReadEULA(string key, string defaultValue, string userSid)
        {
            return ServiceRegistryUtil.ReadEULA(key, defaultValue, userSid);
        }

        public bool WriteEULA(string key, string value, string userSid)
        {
            return ServiceRegistryUtil.WriteEULA(key, value, userSid);
        }
    }
}
