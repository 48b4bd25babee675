/*
 * Translates between the integration-type strings Stream Engine reports in device info and the
 * EyeTrackerIntegrationType enum, and classifies enum values. GetIntegrationTypeForDevice reads
 * the device's string and passes it to FromPrdName. ToPrdName is its inverse over the same five
 * constants, so each known value survives a round trip. Anything unrecognized becomes Invalid in
 * one direction and an empty string in the other.
 */
using System;
using Tobii.EyeX.Config;
using Tobii.StreamEngine;
using Tobii.StreamEngine.Net;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.EyeX.EyeTracking
{
    public static class IntegrationTypeHelper
    {
       public static EyeTrackerIntegrationType GetIntegrationTypeForDevice(IEyeTracker device)
        {
            if (device == null)
            {
                throw new NullReferenceException(nameof(device));
            }

            var integrationType = EyeTrackerIntegrationType.Invalid;

            var raw = device.GetDeviceInfo().integration_type;
            // Null or empty means the device reported nothing, so the result stays Invalid and a
            // warning is logged. A non-empty but unknown string also yields Invalid through
            // FromPrdName's default case, but logs no warning.
            if (!string.IsNullOrEmpty(raw))
            {
                integrationType = FromPrdName(raw);
            }
            else
            {
                device.LogWarning("No integration type returned from stream engine");
            }
            
            return integrationType;
        }

        private const string ProdIntegrationTypePeripheral = "Peripheral";
        private const string ProdIntegrationTypeExternalDisplay = "External_display";
        private const string ProdIntegrationTypeInternalDisplay = "Internal_display";
        private const string ProdIntegrationTypeInternalBase = "Internal_base";
        private const string ProdIntegrationTypeHeadMountedDisplay = "HMD";

        /// <summary>
        /// Matching is exact and case-sensitive. For example, "HMD" gives HeadMountedDisplay, while
        /// "hmd" or "Peripheral " with a trailing space gives Invalid.
        /// </summary>
        public static EyeTrackerIntegrationType FromPrdName(string value)
        {
            switch (value)
            {
                case ProdIntegrationTypePeripheral: return EyeTrackerIntegrationType.Peripheral;
                case ProdIntegrationTypeExternalDisplay: return EyeTrackerIntegrationType.ExternalDisplay;
                case ProdIntegrationTypeInternalDisplay: return EyeTrackerIntegrationType.InternalDisplay;
                case ProdIntegrationTypeInternalBase: return EyeTrackerIntegrationType.InternalBase;
                case ProdIntegrationTypeHeadMountedDisplay: return EyeTrackerIntegrationType.HeadMountedDisplay;
                default: return EyeTrackerIntegrationType.Invalid;
            }
        }

        public static string ToPrdName(this EyeTrackerIntegrationType type)
        {  
            switch (type)
            {
                case EyeTrackerIntegrationType.Peripheral: return ProdIntegrationTypePeripheral;
                case EyeTrackerIntegrationType.ExternalDisplay: return ProdIntegrationTypeExternalDisplay;
                case EyeTrackerIntegrationType.InternalDisplay: return ProdIntegrationTypeInternalDisplay;
                case EyeTrackerIntegrationType.InternalBase: return ProdIntegrationTypeInternalBase;
                case EyeTrackerIntegrationType.HeadMountedDisplay: return ProdIntegrationTypeHeadMountedDisplay;
                // Invalid and any other unlisted value give an empty string, which FromPrdName
                // maps back to Invalid.
                default: return "";
            }
        }

        public static bool IsPeripheral(this EyeTrackerIntegrationType type)
        {
            return EyeTrackerIntegrationType.Peripheral == type;
        }

        /// <summary>
        /// Counts ExternalDisplay as built in, alongside the two internal types; Peripheral,
        /// HeadMountedDisplay and Invalid return false.
        /// </summary>
        public static bool IsBuiltIn(this EyeTrackerIntegrationType type)
         {
             switch (type)
             {
                 case EyeTrackerIntegrationType.InternalDisplay:
                 case EyeTrackerIntegrationType.InternalBase:
                 case EyeTrackerIntegrationType.ExternalDisplay:
                     return true;
                 default:
                     return false;
             }
         }

    }
}
