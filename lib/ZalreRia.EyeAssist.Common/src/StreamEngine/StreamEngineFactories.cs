namespace ZalreRia.EyeAssist.Common.StreamEngine
{
    using System.Collections.Generic;
    using System.Linq;
    using Tobii.StreamEngine;
    using Tobii.StreamEngine.Net;

    /// <summary>
    /// The stream library context the EyeAssist programs share.
    /// </summary>
    public static class StreamEngineEyeTrackerFactory
    {
        private static readonly object Lock = new object();

        /// <summary>
        /// Creates the stream library context once per process.
        /// </summary>
        public static void Init()
        {
            lock (Lock)
            {
                if (EyeTrackerFactory.ApiContext == System.IntPtr.Zero)
                {
                    EyeTrackerFactory.Init();
                }
            }
        }
    }

    /// <summary>
    /// The licence keys that open the eye tracker's licensed functions.
    /// </summary>
    public interface ILicenseKeyProvider
    {
        string[] LicenseKeys { get; }
    }

    public class LicenseKeyProvider : ILicenseKeyProvider
    {
        public LicenseKeyProvider(params string[] licenseKeys)
        {
            LicenseKeys = licenseKeys;
        }

        public string[] LicenseKeys { get; private set; }
    }

    /// <summary>
    /// Opens the connected eye tracker through the stream library with the licence keys.
    /// </summary>
    public class ConnectedEyeTrackerFactory
    {
        private readonly ILicenseKeyProvider _licenseKeyProvider;

        public ConnectedEyeTrackerFactory(ILicenseKeyProvider licenseKeyProvider)
        {
            _licenseKeyProvider = licenseKeyProvider;
        }

        /// <summary>
        /// The first eye tracker listed, opened, or null when none is connected. The results of the
        /// licence keys' validation are added to <paramref name="licenseResults"/>.
        /// </summary>
        public IEyeTracker CreateConnectedEyeTracker(List<tobii_license_validation_result_t> licenseResults = null)
        {
            StreamEngineEyeTrackerFactory.Init();
            var url = EyeTrackerFactory.ListEyeTrackers().FirstOrDefault();
            return url == null ? null : EyeTrackerFactory.Create(url, _licenseKeyProvider.LicenseKeys, licenseResults ?? new List<tobii_license_validation_result_t>());
        }
    }
}
