/*
 * Identifies the eye-tracking platform once, in the constructor, from values under
 * HKEY_LOCAL_MACHINE, and exposes the result as PlatformType and PlatformModel. Three private
 * static properties each read one value from the Tobii product-information key, and fall back to
 * the OEM-information key when that read yields null or empty. The constructor then applies a
 * fixed sequence of exact string matches, in which later matches overwrite earlier ones. The
 * outcome is logged through the error reporting service and recorded as the "device" analytics
 * trait before the properties are set.
 */
using System;
using Microsoft.Win32;
using Tobii.QuavaRia.Common.Analytics;
using Tobii.QuavaRia.Common.Logging;

namespace Tobii.QuavaRia.Common.Platform
{
    /// <summary>
    /// Access platfom information based on eyetracker type
    /// </summary>
    public sealed class PlatformInfo
    {
        /// <summary>
        /// Holds a "name" value for a directly connected eye tracker; only the two exact names
        /// matched in the constructor affect the result.
        /// </summary>
        private const string TetSetverProductsRegistryKeyPath = @"SOFTWARE\Tobii\TETServer\ConnectedProduct";

        private const string ProductInfoKeyPath = @"SOFTWARE\Tobii\ProductInformation";
        /// <summary>
        /// Fallback key, read only for a value that is null or empty under ProductInfoKeyPath.
        /// </summary>
        private const string ProductInfoKeyPathLegacy = @"SOFTWARE\Microsoft\Windows\CurrentVersion\OEMInformation";

        private const string NameKey = "name";
        private const string ProductTypeKey = "ProductType";
        private const string ProductModelKey = "ProductModel";
        private const string EyeTrackerModelKey = "EyeTrackerModel";

        /// <summary>
        /// Creates a PlatformInfo instance.
        /// </summary>
        /// <param name="errorReportingService">The reference to error reporing service.</param>
        /// <exception cref="ArgumentNullException">If error reporting service is null.</exception>
        public PlatformInfo(IErrorReportingService errorReportingService)
        {
            if (errorReportingService == null)
            {
                throw new ArgumentNullException("errorReportingService");
            }

            var errorReportingServiceLocal = errorReportingService;

            // Defaults kept when nothing below matches, so a machine with none of the keys ends as
            // GenericPc with NotApplicable.
            PlatformType platformType = PlatformType.GenericPc;
            PlatformModel platformModel = PlatformModel.NotApplicable;

            /* Information sources
             
            1. P10 / 1750 (eye trackers with touch integrated)
               Information can be found in 
 
                HKEY_LOCAL_MACHINE\SOFTWARE\Tobii\TETServer\ConnectedProduct\Name = MyTobii P10
                HKEY_LOCAL_MACHINE\SOFTWARE\Tobii\TETServer\ConnectedProduct\Name = Tobii 1750

            2. C-Series / I-Series
               Information pre-installed in OEM Registry for C-Series, I-Series

                HKEY_LOCAL_MACHINE\SOFTWARE\Tobii\ProductInformation\ProductType = C-Series
                HKEY_LOCAL_MACHINE\SOFTWARE\Tobii\ProductInformation\ProductModel = C8 / C12 / C15
                HKEY_LOCAL_MACHINE\SOFTWARE\Tobii\ProductInformation\EyeTrackerModel = TobiiXLight / PCEye / PCEye2  / PCEyeExplore

                HKEY_LOCAL_MACHINE\SOFTWARE\Tobii\ProductInformation\ProductType = I-Series
                HKEY_LOCAL_MACHINE\SOFTWARE\Tobii\ProductInformation\ProductModel = I-12 / I-12+ / I-15 / I-15+
                HKEY_LOCAL_MACHINE\SOFTWARE\Tobii\ProductInformation\EyeTrackerModel = PCEye2  / PCEyeExplore
                
                When a value is not present there, the same value names are read from
                HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\OEMInformation
            */

            string productType = ProductType;
            string productModel = ProductModel;
            string eyeTrackerModel = EyeTrackerModel;

            // The three reads above run outside the try block below, so a registry exception from
            // them is not caught here. When all three are null or empty the error is only logged:
            // identification still runs, and the ConnectedProduct key can still set the type.
            if (String.IsNullOrEmpty(productType) && String.IsNullOrEmpty(productModel) && String.IsNullOrEmpty(eyeTrackerModel))
            {
                errorReportingServiceLocal.LogError("Platform identification could not be done, product information is missing!");
            }

            // Identify by specific registry entries/eye tracker model for our own eye trackers
            try
            {
                // OpenSubKey returns null when the key does not exist, so such machines go
                // straight to the model checks.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(TetSetverProductsRegistryKeyPath))
                {
                    if (key != null)
                    {
                        var name = key.GetValue(NameKey) as string;
                        // Comparisons are exact and case-sensitive; any other name leaves the type
                        // unchanged.
                        if (name == "MyTobii P10")
                        {
                            platformType = PlatformType.TobiiP10;
                        }
                        else if (name == "Tobii 1750")
                        {
                            platformType = PlatformType.Tobii1750;
                        }
                    }
                }

                //     PCEye       or    Tobii X Light    ->    PCEye
                if( eyeTrackerModel == "PCEye" || 
                    eyeTrackerModel == "TobiiXLight" )
                {
                        // The eye tracker model sets only the model, never the type. The series
                        // checks below overwrite it only for a listed product model, so C-Series
                        // with ProductModel "C10" and EyeTrackerModel "PCEye2" ends as
                        // TobiiCSeries with PcEye2.
                        platformModel = PlatformModel.PcEye;
                }

                //     PCEye2       or    PCEyeExplore   ->    PCEye2
                if( eyeTrackerModel == "PCEye2" || 
                    eyeTrackerModel == "PCEyeExplore" )
                {
                        platformModel = PlatformModel.PcEye2;
                }

                // A series match overrides any type set from the ConnectedProduct key, so a
                // machine reporting "MyTobii P10" and "C-Series" is classified as TobiiCSeries.
                if (productType == "C-Series")
                {
                    platformType = PlatformType.TobiiCSeries;

                    if (productModel == "C8")
                    {
                       platformModel = PlatformModel.C8;
                    }

                    else if (productModel == "C12")
                    {
                        platformModel = PlatformModel.C12;
                    }
  
                    else if (productModel == "C15")
                    {
                        platformModel = PlatformModel.C15;
                    }
                }

                if(productType == "I-Series")
                {
                    platformType = PlatformType.TobiiISeries;

                    // Plus variants map to the same model. For example, ProductType "I-Series",
                    // ProductModel "I-15+" and EyeTrackerModel "PCEye2" first set PcEye2, then
                    // TobiiISeries and I15.
                    if (productModel == "I-12" || 
                        productModel == "I-12+")
                    {
                        platformModel = PlatformModel.I12;
                    }
                    else if(productModel == "I-15" || 
                            productModel == "I-15+")
                    {
                        platformModel = PlatformModel.I15;
                    }
                }
            }
            catch (Exception e)
            {
                // An exception in the block is logged as a warning, and whatever type and model
                // were assigned before it are kept.
                errorReportingServiceLocal.LogWarn("Error in platform identification", e);
            }

            errorReportingServiceLocal.LogInfoFormat("Identification from ProductType: {0}, ProductModel: {1}, EyeTrackerModel: {2} - Detected Type: {3}, Model: {4}",
                productType, productModel, eyeTrackerModel, platformType, platformModel);

            // Only the type name, not the model, goes to analytics, and this happens before the
            // properties are assigned.
            AnalyticsManager.Instance.AddOrUpdateTrait("device", platformType.ToString());

            PlatformType = platformType;
            PlatformModel = platformModel;
        }

        /// <summary>
        /// Gets the current platform type.
        /// </summary>
        public PlatformType PlatformType { get; private set; }

        /// <summary>
        /// Gets the current platform model.
        /// </summary>
        public PlatformModel PlatformModel { get; private set; }

        /// <summary>
        /// Gets whether the current platform supports monitor rotation.
        /// </summary>
        public bool SupportsRotation
        {
            // True for the I-Series only, whatever the model.
            get { return (PlatformType == PlatformType.TobiiISeries); }
        }

        private static string ProductType
        {
            get
            {
                // All three getters share this pattern: try the Tobii key, then the legacy key
                // when the first result is null or empty. The returned value can still be null or
                // empty when neither key supplies it.
                string productType = GetProductType(ProductInfoKeyPath, ProductTypeKey);
                if (string.IsNullOrEmpty(productType))
                {
                    productType = GetProductType(ProductInfoKeyPathLegacy, ProductTypeKey);
                }
                return productType;
            }
        }

        private static string ProductModel
        {
            get
            {
                string productType = GetProductType(ProductInfoKeyPath, ProductModelKey);
                if (string.IsNullOrEmpty(productType))
                {
                    productType = GetProductType(ProductInfoKeyPathLegacy, ProductModelKey);
                }
                return productType;
            }
        }

        private static string EyeTrackerModel
        {
            get
            {
                string productType = GetProductType(ProductInfoKeyPath, EyeTrackerModelKey);
                if (string.IsNullOrEmpty(productType))
                {
                    productType = GetProductType(ProductInfoKeyPathLegacy, EyeTrackerModelKey);
                }
                return productType;
            }
        }

        /// <summary>
        /// Returns string.Empty when the key is missing, but null when the key exists and the value
        /// is missing or not a string, because "as string" yields null in both cases. Callers treat
        /// both results alike through IsNullOrEmpty.
        /// </summary>
        private static string GetProductType(string subKey, string valueName)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(subKey))
            {
                if (key != null)
                {
                    return key.GetValue(valueName) as string;
                }
            }
            return string.Empty;
        }
    }
}
