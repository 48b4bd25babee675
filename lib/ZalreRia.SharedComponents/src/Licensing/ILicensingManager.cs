namespace ZalreRia.SharedComponents.Licensing
{
    using System;
    using Tobii.Licensing;

    /// <summary>
    /// Monitors the licences of products with the licence library and reports when a product
    /// feature becomes enabled or disabled.
    /// </summary>
    public interface ILicensingManager : IDisposable
    {
        event EventHandler<LicenseFeatureChangedEventArgs> LicenseFeatureChanged;

        event EventHandler MonitorStarted;

        event EventHandler MonitorPaused;

        bool IsMonitoring { get; }

        ILicenseValidator CreateLicenseValidator();

        void MonitorLicense(QlmLicenseProduct product);

        void MonitorLicense(QlmLicenseProduct product, int featureSet, int featureId);

        void PauseMonitor();

        void ResumeMonitor();
    }
}
