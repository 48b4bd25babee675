namespace ZalreRia.SharedComponents.Licensing
{
    /// <summary>
    /// A feature of a licensed product and whether the licence enables it.
    /// </summary>
    public class LicenseFeature
    {
        public LicenseFeature(QlmLicenseProduct product, int featureSet, int featureId)
        {
            Product = product;
            FeatureSet = featureSet;
            FeatureId = featureId;
        }

        public QlmLicenseProduct Product { get; private set; }

        public int FeatureSet { get; private set; }

        public int FeatureId { get; private set; }

        public bool IsEnabled { get; set; }
    }
}
