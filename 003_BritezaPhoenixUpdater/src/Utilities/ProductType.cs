/*
 * Maps the configured product type to the registry subkey names and installed display name for
 * that build flavour. Matching against Development, Review and Production is exact and
 * case-sensitive. Any other value leaves the three derived properties null, while Type keeps the
 * raw setting.
 */
using Briteza.Common.Logging;

namespace Briteza.Phoenix.Updater.Utilities
{
#pragma warning disable CA1724 // Type names should not match namespaces
    public static class ProductType
#pragma warning restore CA1724 // Type names should not match namespaces
    {
        private const string ProductTypeDevelopment = "Development";
        private const string ProductTypeReview = "Review";
        private const string ProductTypeProduction = "Production";

        static ProductType()
        {
            // Defaults to Production when the setting is missing or blank, so only an explicit
            // unrecognised value reaches the no-match case.
            Type = AppSettings.ProductType;
            switch (Type)
            {
                case ProductTypeDevelopment:
                    ApplicationRegistryPath = "Computer Control Development";
                    InstalledName = "Tobii Peltemex Control (Development)";
                    UpdaterServiceRegistryPath = "Computer Control Updater Service Development";
                    break;
                case ProductTypeReview:
                    ApplicationRegistryPath = "Computer Control Review";
                    InstalledName = "Tobii Peltemex Control (Beta)";
                    UpdaterServiceRegistryPath = "Computer Control Updater Service Review";
                    break;
                case ProductTypeProduction:
                    ApplicationRegistryPath = "Computer Control";
                    InstalledName = "Tobii Peltemex Control";
                    UpdaterServiceRegistryPath = "Computer Control Updater Service";
                    break;
            }
        }

        /// <summary>
        /// The raw setting, unchanged even when unrecognised.
        /// </summary>
        public static string Type { get; }
        public static string ApplicationRegistryPath { get; }
        public static string InstalledName { get; }
        public static string UpdaterServiceRegistryPath { get; }
    }
}
