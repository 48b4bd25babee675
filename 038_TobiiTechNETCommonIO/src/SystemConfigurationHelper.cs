/*
 * Persists a SystemConfiguration as indented JSON at a fixed path through IFileSystem, retrying
 * IOExceptions with a 50 ms pause through IThreadSleeper. Writing either creates the folder first
 * or gives up with a logged error when it is absent. Reading distinguishes a missing file, a
 * parsed file and a malformed file, and deletes a malformed one so later reads start from
 * defaults.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.Tech.NETCommon.IO
{
    public class SystemConfigurationHelper : ISystemConfigurationHelper
    {
        private const int MaxRetries = 3;
        private readonly string _systemConfigurationPath;

        public string SystemConfigurationPath => _systemConfigurationPath;

        private readonly IFileSystem _fileSystem;
        private readonly IThreadSleeper _threadSleeper;

        public SystemConfigurationHelper(string systemConfigurationPath, IFileSystem fileSystem, IThreadSleeper threadSleeper)
        {
            _systemConfigurationPath = systemConfigurationPath;
            _fileSystem = fileSystem;
            _threadSleeper = threadSleeper;
        }

        public void WriteSystemConfiguration(SystemConfiguration systemConfiguration, bool createFolderIfNotExists = true)
        {
            // When folder creation is declined and the folder is missing, the method logs and
            // returns without writing or throwing.
            if (createFolderIfNotExists)
            {
                _fileSystem.CreateDirectory(Path.GetDirectoryName(_systemConfigurationPath));
            }
            else if (!_fileSystem.DirectoryExists(Path.GetDirectoryName(_systemConfigurationPath)))
            {
                this.LogError("System Configuration folder does not exist, and we will not create it. WriteSystemConfiguration failed.");
                return;
            }

            // With MaxRetries 3 and <=, the loop makes four attempts. Each failed attempt waits 50
            // ms, the last one included, so about 200 ms pass before the IOException below. Only
            // IOException is retried; other exceptions propagate at once.
            for (var i = 0; i <= MaxRetries; i++)
            {
                try
                {
                    var json = JsonConvert.SerializeObject(systemConfiguration, Formatting.Indented);
                    _fileSystem.WriteAllText(_systemConfigurationPath, json);

                    return;
                }
                catch (IOException e)
                {
                    this.LogDebug("Failed to write system configuration file, retrying.", e);
                    _threadSleeper.Wait(TimeSpan.FromMilliseconds(50));
                }
            }

            throw new IOException("Failed to write system configuration file.");
        }

        public bool GetSystemConfiguration(out SystemConfiguration systemConfiguration)
        {
            for (var i = 0; i <= MaxRetries; i++)
            {
                try
                {
                    if (!_fileSystem.FileExists(_systemConfigurationPath))
                    {
                        // A missing file yields a plain new SystemConfiguration, whose
                        // SystemEnabled is false, whereas a file lacking that key reads back as
                        // true through the converter.
                        systemConfiguration = new SystemConfiguration();
                        return false;
                    }

                    var json = _fileSystem.ReadAllText(_systemConfigurationPath);
                    try
                    {
                        systemConfiguration = JsonConvert.DeserializeObject<SystemConfiguration>(json);
                        return true;
                    }
                    catch (JsonException)
                    {
                        // The file exists, but was malformed. Remove it and return with default
                        // settings.
                        this.LogError("The System Configuration file was malformed, removing it.");
                        // An IOException from this delete reaches the outer catch, so the whole
                        // read is retried.
                        _fileSystem.Delete(_systemConfigurationPath);

                        systemConfiguration = new SystemConfiguration();
                        return false;
                    }
                }
                catch (IOException e)
                {
                    this.LogDebug("Failed to read system configuration file, retrying.", e);
                    _threadSleeper.Wait(TimeSpan.FromMilliseconds(50));
                }
            }

            throw new IOException("Failed to read system configuration file.");
        }
    }
}
