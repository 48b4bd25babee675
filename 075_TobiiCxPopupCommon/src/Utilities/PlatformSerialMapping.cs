/*
 * Maps a device serial number to the display name of its hardware platform. A serial starting with
 * "MTC" goes straight to C-Series. Otherwise, any text from the first hyphen on is dropped, and
 * the rest is upper-cased and looked up in a fixed table. Blank, unknown or failing input gives
 * null, and failures are logged.
 */
using System;
using System.Collections.Generic;
using Tobii.Cx.Popup.Common.Logging;

namespace Tobii.Cx.Popup.Common.Utilities
{
    public static class PlatformSerialMapping
    {
        #region PlatformNames
        private const string P10 = "P10";
        private const string CSeries = "C-Series";
        private const string ISeriesClassic = "I-Series Classic";
        private const string ISeriesPlus = "I-Series Plus";
        private const string ISeries = "I-Series";
        private const string TDISeries = "TD I-Series";
        private const string Indi = "Indi";
        private const string I110 = "I110";
        private const string PCEye = "PCEye";
        private const string PCEyeGo = "PCEye Go";
        private const string PCEyeExplore = "PCEye Explore";
        private const string PCEye5 = "PCEye 5";
        #endregion

        public static string FindPlatformNameForSerial(string serial)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(serial))
                    return null;

                // This test runs before the hyphen trim and the upper-casing, so it matches on the
                // raw serial and is case-sensitive.
                if (serial.StartsWith("MTC")) return CSeries;

                // For example, "tdg13-0042" becomes "tdg13", which the next line upper-cases to
                // find I-Series.
                if (serial.Contains("-")) serial = serial.Split('-')[0];

                // The whole remaining text must equal a key, so "TDG13X" finds nothing.
                return _serialToPlatformMapping.TryGetValue(serial.ToUpperInvariant(), out var platname) ? platname : null;
            }
            catch (Exception e)
            {
                Log.Error("Error determining platform.", e);
            }

            return null;
        }

        /// <summary>
        /// Keys must stay upper-case, because lookups upper-case the serial first.
        /// </summary>
        private static Dictionary<string, string> _serialToPlatformMapping = new Dictionary<string, string>
        {
            {"MTP10", P10},
            {"TAMXX", ISeriesClassic},
            {"TAM12", ISeriesClassic},
            {"TAM15", ISeriesClassic},
            {"TDI12", ISeriesPlus},
            {"TDI15", ISeriesPlus},
            {"TDH10", Indi},
            {"TDTW7", Indi},
            {"TDG10", I110},
            {"TD110", I110},
            {"TD112", I110},
            {"TDG13", ISeries},
            {"TDG16", ISeries},
            {"TD13L", TDISeries},
            {"TD16L", TDISeries},
            { "PCEYE", PCEye},
            { "PCEGO", PCEyeGo},
            { "PCEXP", PCEyeExplore},
            { "IS514", PCEye5}
        };
    }
}
