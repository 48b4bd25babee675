namespace Briteza.EyeTracking.Core.Utils.Extensions
{
    public static class StringExtensions
    {
        /// <summary>True for null, empty or white-space-only text.</summary>
        public static bool IsWhitespace(this string value) => string.IsNullOrWhiteSpace(value);
    }
}
