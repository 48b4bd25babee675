/*
 * Thin wrappers over Json.NET's default serializer settings, so JSON conversions read as extension
 * calls on strings and objects.
 */
using Newtonsoft.Json;

namespace Briteza.Phoenix.Updater.Utilities.Extensions
{
    public static class JsonExtension
    {
        public static T FromJson<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        public static string ToJson(this object value)
        {
            return JsonConvert.SerializeObject(value);
        }
    }
}
