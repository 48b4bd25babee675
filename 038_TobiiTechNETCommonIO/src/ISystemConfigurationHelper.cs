/*
 * Reads and writes the stored SystemConfiguration; the read's return value reports whether stored
 * settings were actually loaded.
 */
namespace Tobii.Tech.NETCommon.IO
{
    public interface ISystemConfigurationHelper
    {
        string SystemConfigurationPath { get; }

        void WriteSystemConfiguration(SystemConfiguration systemConfiguration, bool createFolderIfNotExists = true);

        bool GetSystemConfiguration(out SystemConfiguration systemConfiguration);
    }
}
