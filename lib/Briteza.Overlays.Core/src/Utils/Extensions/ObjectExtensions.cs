using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Briteza.Overlays.Core.Utils.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>Serializes the value to JSON (enums by name), for log entries.</summary>
        public static string ToJson(this object value) => JsonConvert.SerializeObject(value, new StringEnumConverter());
    }
}
