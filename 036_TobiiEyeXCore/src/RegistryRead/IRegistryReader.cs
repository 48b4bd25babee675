using Microsoft.Win32;

namespace Tobii.EyeX.Core.RegistryRead
{
    /// <summary>
    /// Reads one registry value as text for the registry proxy.
    /// </summary>
    public interface IRegistryReader
    {
        RegistryReadResponse GetKey(RegistryHive hive, RegistryView view, string key, string field);
    }
}
