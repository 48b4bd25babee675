namespace ZalreRia.SharedComponents.Licensing
{
    public class LicenseFeatureChangedEventArgs : System.EventArgs
    {
        public LicenseFeatureChangedEventArgs(LicenseFeature feature)
        {
            Feature = feature;
        }

        public LicenseFeature Feature { get; private set; }
    }
}
