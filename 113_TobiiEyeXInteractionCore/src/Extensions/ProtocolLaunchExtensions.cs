/*
 * Recognizes strings that begin with the custom URL scheme prefix and strips that prefix to get
 * the arguments. For example, the prefix followed by abc gives abc. Input without the prefix gives
 * an empty string.
 */
using System;
using System.Collections.Generic;

namespace Tobii.EyeX.Interaction.Core.Extensions
{
    public static class ProtocolLaunchExtensions
    {
        public static string UrlProtocol = "tobii-eye-tracking:";

        public static bool IsProtocolUrl(this string input)
        {
            return input.StartsWith(UrlProtocol);
        }

        public static string GetArgumentsFromProtocolUrl(this string input)
        {
            if (IsProtocolUrl(input))
                return input.Remove(0, UrlProtocol.Length);
            else
                return string.Empty;
        }
    }
}
