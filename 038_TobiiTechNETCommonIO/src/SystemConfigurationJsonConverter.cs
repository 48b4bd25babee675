/*
 * Gives SystemConfiguration a hand-written JSON shape. WriteJson emits every property as a string;
 * for example, SystemQuit true, SystemEnabled false and no device give
 * {"SystemQuit":"True","SystemEnabled":"False","LastConnectedDevice":""}. ReadJson loads the
 * object and fills each property from its key or a fixed default, so partial files still load.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Tobii.Tech.NETCommon.IO
{
    public class SystemConfigurationJsonConverter : JsonConverter<SystemConfiguration>
    {
        public override void WriteJson(JsonWriter writer, SystemConfiguration value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName(nameof(value.SystemQuit));
            writer.WriteValue(Convert.ToString(value.SystemQuit));
            writer.WritePropertyName(nameof(value.SystemEnabled));
            writer.WriteValue(Convert.ToString(value.SystemEnabled));
            writer.WritePropertyName(nameof(value.LastConnectedDevice));
            // A null device is written as an empty string, so it reads back as "" rather than
            // null.
            writer.WriteValue(Convert.ToString(value.LastConnectedDevice ?? string.Empty));
            writer.WriteEndObject();
        }

        public override SystemConfiguration ReadJson(JsonReader reader, Type objectType, SystemConfiguration existingValue,bool hasExistingValue, JsonSerializer serializer)
        {
            var systemConfiguration = new SystemConfiguration();
            // A top-level value that is not an object makes JObject.Load throw, which
            // SystemConfigurationHelper treats as a malformed file.
            var jObject = JObject.Load(reader);

            // SystemQuit takes precedence over the legacy SystemDisabled key when both are
            // present.
            if (jObject.ContainsKey(nameof(systemConfiguration.SystemQuit)))
                systemConfiguration.SystemQuit = jObject[nameof(systemConfiguration.SystemQuit)].ToObject<bool>();
            else if (jObject.ContainsKey("SystemDisabled")) // To support migration from Tobii Experience Diagnostics component.
                systemConfiguration.SystemQuit = jObject["SystemDisabled"].ToObject<bool>();
            else
                systemConfiguration.SystemQuit = false; // This is due to TTI writing settings for SystemQuit. SystemDisabled is not just read, but written too.

            // A missing SystemEnabled key defaults to true.
            if (jObject.ContainsKey(nameof(systemConfiguration.SystemEnabled)))
                systemConfiguration.SystemEnabled = jObject[nameof(systemConfiguration.SystemEnabled)].ToObject<bool>();
            else
                systemConfiguration.SystemEnabled = true;

            if (jObject.ContainsKey(nameof(systemConfiguration.LastConnectedDevice)))
                systemConfiguration.LastConnectedDevice = jObject[nameof(systemConfiguration.LastConnectedDevice)].ToObject<string>();
            else
                systemConfiguration.LastConnectedDevice = null;

            return systemConfiguration;
        }
    }
}
