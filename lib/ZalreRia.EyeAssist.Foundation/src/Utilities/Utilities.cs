namespace ZalreRia.EyeAssist.Foundation.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Controls.Primitives;
    using Client;

    public static class ElementActivationUtilities
    {
        /// <summary>
        /// Toggles the check box or toggle button that was activated (by gaze or otherwise).
        /// </summary>
        public static void ToggleControl(object control)
        {
            var toggleButton = control as ToggleButton;
            if (toggleButton != null)
            {
                toggleButton.IsChecked = toggleButton.IsChecked != true;
            }
        }
    }

    public static class OperatingSystemExtensions
    {
        /// <summary>
        /// True on Windows 8 and later.
        /// </summary>
        public static bool HasWindows8Capabilities(this OperatingSystem operatingSystem)
        {
            return operatingSystem.Platform == PlatformID.Win32NT && operatingSystem.Version >= new Version(6, 2);
        }
    }

    /// <summary>
    /// Reads text of key-value pairs, such as "LeftClick:True;Scroll:False".
    /// </summary>
    public class KeyValuePairParser
    {
        private readonly char _pairSeparator;
        private readonly char _keyValueSeparator;
        private readonly ILog _log;

        public KeyValuePairParser(char pairSeparator, char keyValueSeparator, ILog log)
        {
            _pairSeparator = pairSeparator;
            _keyValueSeparator = keyValueSeparator;
            _log = log;
        }

        /// <summary>
        /// The pairs in their order; a pair without a key or a boolean value is logged and skipped, and
        /// of a key given twice the last value counts.
        /// </summary>
        public IDictionary<string, bool> ParseKeyValuePairsWithBooleanValues(string text)
        {
            var pairs = new Dictionary<string, bool>();
            foreach (var pair in (text ?? string.Empty).Split(new[] { _pairSeparator }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(_keyValueSeparator);
                bool value;
                if (parts.Length != 2 || string.IsNullOrWhiteSpace(parts[0]) || !bool.TryParse(parts[1].Trim(), out value))
                {
                    _log.Warn("Skipping the malformed key-value pair '" + pair + "'.");
                    continue;
                }

                pairs[parts[0].Trim()] = value;
            }

            return pairs;
        }
    }
}
