namespace ZalreRia.SharedComponents.Licensing
{
    /// <summary>
    /// Tells whether the user must provide a licence (no pass condition holds) or not.
    /// </summary>
    public class LicenseRequestedEventArgs : System.EventArgs
    {
        public LicenseRequestedEventArgs(bool requestLicense)
        {
            RequestLicense = requestLicense;
        }

        public bool RequestLicense { get; private set; }
    }
}
