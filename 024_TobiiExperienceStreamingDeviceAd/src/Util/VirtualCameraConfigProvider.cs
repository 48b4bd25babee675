using System;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Definitions;

namespace Tobii.Experience.Streaming.DeviceAdapter.Util
{
    /// <summary>
    /// Provides access to the VCam configuration values
    /// </summary>
    public sealed class VirtualCameraConfigProvider : IVirtualCameraConfigProvider
    {
        private const string ConfigFileName = "vcam.config.json";
        private readonly Lazy<VirtualCameraConfig> _config;

        /// <summary>
        /// Provider access to config values
        /// The provider is able to (re)load the config values and broadcast changes.
        /// </summary>
        public VirtualCameraConfig Value
        {
            get
            {
                return _config.Value;
            }
        }

        /// <summary>
        /// Provides access to the VCam configuration values
        /// </summary>
        public VirtualCameraConfigProvider()
        {
            // Deferred to the first read of Value and run once, so the file is read at most once
            // per provider. Later edits to the file are not picked up.
            _config = new Lazy<VirtualCameraConfig>(LoadConfig);
        }

        private VirtualCameraConfig LoadConfig()
        {
            // The file is looked for beside the entry assembly, not beside this library.
            var location = Assembly.GetEntryAssembly().Location;
            var appDir = Path.GetDirectoryName(location);
            var path = Path.Combine(appDir, ConfigFileName);

            try
            {
                string configJson = File.ReadAllText(path);
                return JsonConvert.DeserializeObject<VirtualCameraConfig>(configJson);
            }
            catch (Exception ex)
            {
                this.LogError("Failed to load VCam config", ex);
                return null;
            }
        }
    }
}
