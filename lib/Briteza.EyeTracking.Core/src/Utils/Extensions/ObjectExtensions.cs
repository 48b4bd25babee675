using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Briteza.EyeTracking.Core.Utils.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>The object as JSON, enum values by name; used in log messages.</summary>
        public static string ToJson(this object value) => JsonConvert.SerializeObject(value, new StringEnumConverter());
    }
}
