/*
 * Trims device strings: the firmware version comes from the text after the first '/' and the
 * controller version from the text before it.
 */
using System;

namespace Tobii.Configuration.Common.Extensions
{
    public static class StringExtensions
    {
        public static string ToFirmwareVersion(this string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;

            int index = value.IndexOf('/');
            if (index >= 0 && index < value.Length)
                value = value.Substring(index + 1);

            string[] tokens = value.Split('.');
            if (tokens.Length <= 3)
                return value;

            string version = "";
            for (int i = 0; i < 3; i++)
            {
                if (i != 0)
                    version += ".";

                version += tokens[i];
            }

            return version;
        }

        public static string ToEyeXControllerVersion(this string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;

            var index = value.IndexOf('/');
            // A missing '/' or one at position 0 gives an empty string, and "ctrl/1.2" gives
            // "ctrl".
            if (index <= 0)
                return string.Empty;

            if (index > 0 && index < value.Length)
                return value.Substring(0, index);

            return value;
        }

        public static string ToModelName(this string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;

            return value.Replace('_', ' ');
        }
    }
}
