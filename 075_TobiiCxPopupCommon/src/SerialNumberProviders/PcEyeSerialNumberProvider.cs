/*
 * Maps the installed PCEye tracker model to a fixed default serial number. On a desktop PC the
 * model comes from one of two HKLM keys. If both are empty, it comes from the prefix of a
 * caller-set tracker serial, and a PCEye5 found that way is written back to the first key. Other
 * platforms and unknown models yield the generic PC value.
 */
using Microsoft.Win32;
using System;
using Tobii.Cx.Popup.Common.Utilities;

namespace Tobii.Cx.Popup.Common.SerialNumberProviders
{
    /// <summary>
    /// The serial number provider for the PC Eye product system.
    /// </summary>
    public class PcEyeSerialNumberProvider : ISerialNumberProvider
    {
        private const string DefaultSerialNumberPcEye = "PCEYE";
        private const string DefaultSerialNumberPcEyeGo = "PCEGO";
        private const string DefaultSerialNumberPcEyeExplore = "PCEXP";
        private const string DefaultSerialNumberPcEye5 = "IS514";
        private const string DefaultGenericPcSerialNumber = "GENPC";
        private const string ProductInfoKeyPath = "SOFTWARE\\Tobii\\ProductInformation";
        private const string ProductInfoKeyPathLegacy = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\OEMInformation";
        private const string ProductModelKey = "EyeTrackerModel";

        /// <inheritdoc />
        public string SerialNumber
        {
            get
            {
                if (PlatformInfo.Identity == PlatformInfoIdentity.DESKTOP_PC)
                {
                    var model = GetEyeTrackerModel(ProductInfoKeyPath);
                    if (string.IsNullOrEmpty(model))
                    {
                        // if empty, fallback to legacy-path for OEM installation.
                        model = GetEyeTrackerModel(ProductInfoKeyPathLegacy);
                    }
                    // The fallback has a private getter, so callers must set
                    // EyeTrackerSerialNumberFallback before reading SerialNumber for this branch
                    // to run.
                    if (string.IsNullOrEmpty(model) && !string.IsNullOrEmpty(EyeTrackerSerialNumberFallback))
                    {
                        // fallback to serial number as this is the only thing available at this point
                        try
                        {
                            // Takes the text before the first dash: for "IS514-0001" the prefix is
                            // "IS514", which matches case-insensitively and selects PCEye5. A
                            // value without a dash makes IndexOf return -1, Substring throws, and
                            // the outer catch leaves the model empty.
                            if (EyeTrackerSerialNumberFallback.Substring(0, EyeTrackerSerialNumberFallback.IndexOf('-'))
                                .Equals(DefaultSerialNumberPcEye5, StringComparison.OrdinalIgnoreCase))
                            {
                                model = "PCEye5";

                                try
                                {
                                    // Only access denial is caught here; other write failures
                                    // reach the outer catch, but model is already set, so IS514 is
                                    // still returned.
                                    using (var key = Registry.LocalMachine.CreateSubKey(ProductInfoKeyPath))
                                    {
                                        key?.SetValue(ProductModelKey, model);
                                    }
                                }
                                catch (UnauthorizedAccessException)
                                {
                                    // ignore and work on...
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }

                    // Case-sensitive exact match; a null, empty or unlisted model falls through to
                    // the generic value.
                    switch (model)
                    {
                        case "PCEye":
                            return DefaultSerialNumberPcEye;

                        case "PCEye2":
                            return DefaultSerialNumberPcEyeGo;

                        case "PCEyeExplore":
                            return DefaultSerialNumberPcEyeExplore;

                        case "PCEye5":
                            return DefaultSerialNumberPcEye5;
                    }
                }
                return DefaultGenericPcSerialNumber;
            }
        }

        /// <inheritdoc />
        public string EyeTrackerSerialNumberFallback
        {
            private get; set;
        }

        /// <summary>
        /// A missing subkey gives an empty string, and a missing or non-string value gives null;
        /// IsNullOrEmpty at the call site treats both alike.
        /// </summary>
        private string GetEyeTrackerModel(string subKey)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(subKey))
            {
                if (key != null)
                {
                    return key.GetValue(ProductModelKey) as string;
                }
            }
            return string.Empty;
        }
    }
}
