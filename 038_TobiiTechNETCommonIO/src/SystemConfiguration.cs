/*
 * Holds three settings; the attribute makes Json.NET read and write it through
 * SystemConfigurationJsonConverter, with that converter's defaults.
 */
namespace Tobii.Tech.NETCommon.IO
{
    using Newtonsoft.Json;

    [JsonConverter(typeof(SystemConfigurationJsonConverter))]
    public class SystemConfiguration
    {
        public bool SystemQuit { get; set; }
        public bool SystemEnabled { get; set; }
        public string LastConnectedDevice { get; set; }
    }
}
