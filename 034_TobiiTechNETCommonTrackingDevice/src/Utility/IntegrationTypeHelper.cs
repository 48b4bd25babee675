/*
 * Converts between the integration-type strings reported for a tracker and the
 * EyeTrackerIntegrationType enum, and classifies enum values. GetIntegrationTypeForDevice reads
 * the device-info string and maps it through FromPrdName. ToPrdName is the reverse mapping, and
 * IsPeripheral and IsBuiltIn group the enum values.
 */
using System;
using Tobii.Experience.Logging.Abstractions;
using Tobii.StreamEngine;
using Tobii.StreamEngine.Net;
using Tobii.EyeX.Config;
using Tobii.Tech.NETCommon.TrackingDevice.Config;

namespace Tobii.Tech.NETCommon.TrackingDevice.Utility
{
    public static class IntegrationTypeHelper
    {
        private const string ProdIntegrationTypePeripheral = "Peripheral";
        private const string ProdIntegrationTypeExternalDisplay = "External_display";
        private const string ProdIntegrationTypeInternalDisplay = "Internal_display";
        private const string ProdIntegrationTypeInternalBase = "Internal_base";
        /// <summary>
        /// The first two strings match the literals that the device selection and the
        /// last-connected manager test on discovered devices.
        /// </summary>
        private const string ProdIntegrationTypeHeadMountedDisplay = "HMD";

        public static EyeTrackerIntegrationType GetIntegrationTypeForDevice(IEyeTracker device)
        {
            if (device == null)
            {
                // A null device throws before any device info is requested.
                throw new NullReferenceException("device");
            }

            var integrationType = EyeTrackerIntegrationType.Unknown;

            var integrationTypeString = device.GetDeviceInfo().integration_type;

            // An empty or missing string yields Unknown and logs a warning instead of going
            // through FromPrdName.
            if (!string.IsNullOrEmpty(integrationTypeString))
            {
                integrationType = FromPrdName(integrationTypeString);
            }
            else
            {
                device.LogWarning($"No integration type returned from stream engine");
            }

            return integrationType;
        }

        public static EyeTrackerIntegrationType FromPrdName(string value)
        {
            // Matching is exact and case-sensitive, so "peripheral" or "HMD " map to Unknown. Null
            // also maps to Unknown, since it matches no case label.
            switch (value)
            {
                case ProdIntegrationTypePeripheral:
                    return EyeTrackerIntegrationType.Peripheral;
                case ProdIntegrationTypeExternalDisplay:
                    return EyeTrackerIntegrationType.ExternalDisplay;
                case ProdIntegrationTypeInternalDisplay:
                    return EyeTrackerIntegrationType.InternalDisplay;
                case ProdIntegrationTypeInternalBase:
                    return EyeTrackerIntegrationType.InternalBase;
                case ProdIntegrationTypeHeadMountedDisplay:
                    return EyeTrackerIntegrationType.HeadMountedDisplay;
                default:
                    return EyeTrackerIntegrationType.Unknown;
            }
        }

        public static string ToPrdName(this EyeTrackerIntegrationType type)
        {
            switch (type)
            {
                case EyeTrackerIntegrationType.Peripheral:
                    return ProdIntegrationTypePeripheral;
                case EyeTrackerIntegrationType.ExternalDisplay:
                    return ProdIntegrationTypeExternalDisplay;
                case EyeTrackerIntegrationType.InternalDisplay:
                    return ProdIntegrationTypeInternalDisplay;
                case EyeTrackerIntegrationType.InternalBase:
                    return ProdIntegrationTypeInternalBase;
                case EyeTrackerIntegrationType.HeadMountedDisplay:
                    return ProdIntegrationTypeHeadMountedDisplay;
                // Unknown maps to an empty string, which reads back as Unknown, so the five named
                // types and Unknown all round-trip through ToPrdName and FromPrdName.
                case EyeTrackerIntegrationType.Unknown:
                default:
                    return "";
            }
        }
        

        public static bool IsPeripheral(this EyeTrackerIntegrationType type)
        {
            return type == EyeTrackerIntegrationType.Peripheral;
        }

        public static bool IsBuiltIn(this EyeTrackerIntegrationType type)
        {
            // Peripheral, ExternalDisplay and Unknown count as not built in.
            return type == EyeTrackerIntegrationType.HeadMountedDisplay ||
                   type == EyeTrackerIntegrationType.InternalBase ||
                   type == EyeTrackerIntegrationType.InternalDisplay;
        }
    }
}
