/*
 * Reads three values from the application configuration's appSettings once, in the static
 * constructor, and exposes them as read-only properties for the process lifetime; a missing or
 * unparseable value falls back to a default.
 */
using System;
using System.Configuration;
using Briteza.Phoenix.Updater.Utilities.Extensions;

namespace Briteza.Phoenix.Updater.Utilities
{
    public static class AppSettings
    {
        private const string ProductTypeAppSetting = "ProductType";
        private const string PollIntervalMsAppSetting = "PollIntervalMs";
        private const string IgnoreLocalBuildAppSetting = "IgnoreLocalBuild";

        private const string DefaultProductType = "Production";
        /// <summary>
        /// 60 minutes, i.e. 3,600,000 ms.
        /// </summary>
        private static readonly int DefaultPollIntervalMs = (int)TimeSpan.FromMinutes(60).TotalMilliseconds;
        private const bool DefaultIgnoreLocalBuild = false;

        static AppSettings()
        {
            ProductType = ReadString(ProductTypeAppSetting, DefaultProductType);
            PollIntervalMs = ReadInt(PollIntervalMsAppSetting, DefaultPollIntervalMs);
            IgnoreLocalBuild = ReadBool(IgnoreLocalBuildAppSetting, DefaultIgnoreLocalBuild);
        }

        public static string ProductType { get; }
        public static int PollIntervalMs { get; }
        public static bool IgnoreLocalBuild { get; }

        private static string ReadString(string appSetting, string defaultValue)
        {
            var value = ConfigurationManager.AppSettings[appSetting];
            // A missing key gives null, so absent, empty or blank entries all fall back to the
            // default.
            if (value.IsWhitespace())
                value = defaultValue;

            return value;
        }

        private static int ReadInt(string appSetting, int defaultValue)
        {
            // TryParse fails on null or text like "5m", giving the default; "0" or a negative
            // number parses and is returned unchanged.
            var isValid = int.TryParse(ConfigurationManager.AppSettings[appSetting], out var value);
            return isValid ? value : defaultValue;
        }

        private static bool ReadBool(string appSetting, bool defaultValue)
        {
            // Accepts "true" or "false" in any letter case; anything else gives the default.
            var isValid = bool.TryParse(ConfigurationManager.AppSettings[appSetting], out var value);
            return isValid ? value : defaultValue;
        }
    }
}
