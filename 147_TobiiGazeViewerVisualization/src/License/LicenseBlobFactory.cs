using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Tobii.GazeViewer.Common.Settings;
using Tobii.Licensing;

namespace Tobii.GazeViewer.Visualization.License
{
    public static class LicenseBlobFactory
    {
        private static readonly string LicenseOverrideFilePath = Path.Combine("License", "licenseoverride.xml");

        /// <summary>
        /// Creates the license blob with product specific info, including license url.
        /// </summary>
        public static LicenseBlob CreateLicenseBlob()
        {
            // The override file is looked up relative to the current working directory, not the
            // executable folder.
            if (File.Exists(LicenseOverrideFilePath))
            {
                using (var xmlReader = XmlReader.Create(new StreamReader(LicenseOverrideFilePath)))
                {
                    // With wrong XML, deserialize will throw exception
                    var xmlSerializer = new XmlSerializer(typeof(LicenseBlob));
                    // If the root element does not match LicenseBlob, the file is ignored and the
                    // built-in defaults below are used; malformed XML still throws.
                    if (xmlSerializer.CanDeserialize(xmlReader))
                    {
                        return (LicenseBlob)xmlSerializer.Deserialize(xmlReader);
                    }
                }
            }

            // Fallback blob; only the activation URL (the licence library's web service, its
            // vendor address) comes from settings, read on every call. Whether a trial is granted
            // is the licence library's decision.
            return new LicenseBlob(productId: 1,
                                   productName: "Tobii Gaze Viewer",
                                   persistenceKey: null,
                                   publicKey: "YOUR_PUBLIC_KEY",
                                   encryptionKey: null,
                                   version: "1.0",
                                   vendor: SettingsStore.Instance.GetValueOrDefault(GazeViewerSettings.WebService),
                                   live: true,
                                   storageStrategy: StorageStrategy.QlmRegistry);
        }
    }
}
