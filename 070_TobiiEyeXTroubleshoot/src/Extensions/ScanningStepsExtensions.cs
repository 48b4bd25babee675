/*
 * Builds resource keys from the step enum's type name, a section tag and the step value, then
 * looks them up in LanguageResources, so each step gets a heading, description and status text.
 * Missing keys and lookup exceptions both give an empty string. Help links come from
 * ErrorLinksProvider, and its exceptions are turned into an empty string as well.
 */
using System;
using System.Resources;
using Tobii.EyeX.Troubleshoot.Localization;
using Tobii.EyeX.Troubleshoot.Scanning.Helpers;

namespace Tobii.EyeX.Troubleshoot.Extensions
{
    public static class ScanningStepsExtensions
    {
        public static ResourceManager ResourceManager = new ResourceManager(typeof(LanguageResources));

        public static string GetDisplayName(this ScanningSteps scanningStep)
        {
            return GetResourceString(scanningStep.GetType().Name + "_PrimaryHeading_" + scanningStep);
        }

        public static String GetDescription(this ScanningSteps scanningStep, bool isPeripheral)
        {
            var descriptionResourceName = scanningStep.GetType().Name + "_MessageBody_" + scanningStep;
            
            // For example, FindTrackers with isPeripheral true looks up
            // ScanningSteps_MessageBody_FindTrackers_Peripheral, while every other step ignores
            // the flag.
            if (isPeripheral && (scanningStep == ScanningSteps.FindTrackers || scanningStep == ScanningSteps.ListTrackers))
            {
                descriptionResourceName += "_Peripheral";
            }

            return GetResourceString(descriptionResourceName);
        }

        public static String GetErrorMessage(this ScanningSteps scanningStep)
        {
            return GetResourceString(scanningStep.GetType().Name + "_Status_" + scanningStep);
        }

        public static String GetErrorLink(this ScanningSteps scanningStep)
        {
            return GetErrorHelpLink(scanningStep);
        }

        private static string GetResourceString(string resourceName)
        {
            try
            {
                // GetString returns null for an unknown key, and the coalesce keeps null from
                // reaching callers such as the description converter.
                return ResourceManager.GetString(resourceName) ?? string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        private static string GetErrorHelpLink(this ScanningSteps scanningsStep)
        {
            try
            {
                return ErrorLinksProvider.GetErrorUri(scanningsStep);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
