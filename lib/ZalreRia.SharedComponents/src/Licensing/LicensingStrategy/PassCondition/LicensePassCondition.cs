namespace ZalreRia.SharedComponents.Licensing.LicensingStrategy.PassCondition
{
    /// <summary>
    /// Holds while the licensing manager reports the product's licence enabled, that is, while the
    /// licence library accepts a licence of the product; unknown until the manager first reports.
    /// </summary>
    public class LicensePassCondition : PassConditionBase
    {
        private readonly ILicensingManager _licensingManager;
        private readonly QlmLicenseProduct _product;

        public LicensePassCondition(ILicensingManager licensingManager, QlmLicenseProduct product)
        {
            _licensingManager = licensingManager;
            _product = product;
            _licensingManager.LicenseFeatureChanged += OnLicenseFeatureChanged;
            _licensingManager.MonitorLicense(product);
        }

        protected override void Dispose(bool disposeManaged)
        {
            _licensingManager.LicenseFeatureChanged -= OnLicenseFeatureChanged;
        }

        private void OnLicenseFeatureChanged(object sender, LicenseFeatureChangedEventArgs e)
        {
            if (e.Feature.Product == _product)
            {
                SetIsPass(e.Feature.IsEnabled);
            }
        }
    }
}
