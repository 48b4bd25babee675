using Microsoft.Win32;

namespace Tobii.EyeX.Core.RegistryWrite
{
    /// <summary>
    /// Writes one registry value for the registry proxy, creating the key when missing.
    /// </summary>
    public interface IRegistryWriter
    {
        RegistryWriteResponse SetKey(RegistryHive hive, RegistryView view, string key, string field, string value);
    }
}
