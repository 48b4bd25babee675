using Newtonsoft.Json;

namespace Tobii.EyeX.Common.Json
{
    public static class JsonExtensions
    {
        /// <summary>
        /// Reads a JSON text into a new T (property names match regardless of case).
        /// </summary>
        public static T Deserialize<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
