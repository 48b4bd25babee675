/*
 * Loads the virtual camera configuration from a JSON file embedded as a manifest resource, parsing
 * it once through a Lazy on first access to Value. The lookup first tries the assembly that
 * defines this class, then falls back to the entry assembly when that yields blank text. Any of
 * the five exception types caught in LoadConfig turns into a null config.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Tobii.Experience.Streaming.Definitions;

namespace Tobii.Experience.Streaming.DeviceAdapter.Util
{
    /// <summary>
    /// Provides access to the VCam configuration values
    /// </summary>
    public sealed class ResourceVirtualCameraConfigProvider : IVirtualCameraConfigProvider
    {
        private const string ConfigFileName = "vcam.config.json";
        /// <summary>
        /// Built with a value factory, so Lazy runs LoadConfig once and caches its result, null
        /// included. It also caches an exception thrown by LoadConfig and rethrows it on each later
        /// access.
        /// </summary>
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
        public ResourceVirtualCameraConfigProvider()
        {
            _config = new Lazy<VirtualCameraConfig>(LoadConfig);
        }

        private VirtualCameraConfig LoadConfig()
        {
            try
            {
                string configJson = ReadResourceText(ConfigFileName, Assembly.GetAssembly(typeof(ResourceVirtualCameraConfigProvider)));

                // If passing a dll as args to dllhost, Assembly.GetAssembly will return the wrong path.
                if (string.IsNullOrWhiteSpace(configJson))
                {
                    configJson = ReadResourceText(ConfigFileName, Assembly.GetEntryAssembly());
                }

                // Exception types other than the five caught below propagate out of LoadConfig and
                // thus out of Value.
                return JsonConvert.DeserializeObject<VirtualCameraConfig>(configJson);
            }
            catch (OutOfMemoryException)
            {
            }
            catch (IOException)
            {
            }
            catch (ArgumentException)
            {
            }
            catch (BadImageFormatException)
            {
            }
            catch (NotImplementedException)
            {
            }

            return null;
        }

        private static string ReadResourceText(string resourceName, Assembly asm)
        {
            // Matches by case-insensitive suffix because manifest resource names usually carry a
            // namespace prefix. If several names end this way, the first one listed wins.
            string fullResourceName = asm.GetManifestResourceNames().FirstOrDefault(r => r.EndsWith(resourceName, StringComparison.OrdinalIgnoreCase));

            // When nothing matches, this returns empty text, which is what triggers the
            // entry-assembly fallback in LoadConfig.
            if (string.IsNullOrWhiteSpace(fullResourceName))
            {
                return string.Empty;
            }

            using (var stream = asm.GetManifestResourceStream(fullResourceName))
            {
                if (stream == null)
                {
                    return string.Empty;
                }

                // UTF8 is only the fallback encoding; a byte order mark in the resource still
                // overrides it.
                using (var reader = new StreamReader(stream, System.Text.Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
