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

            // Fallback blob; only the activation URL comes from settings, read on every call.
            return new LicenseBlob(productId: 1,
                                   productName: "Tobii Gaze Viewer",
                                   hostId: "YOUR_HOST_ID",
                                   publicKey: "YOUR_PUBLIC_KEY",
                                   subscriptionKeyType: "YOUR_SUBSCRIPTION_KEY_TYPE",
                                   version: "1.0",
                                   licenseActivationUrl: SettingsStore.Instance.GetValueOrDefault(GazeViewerSettings.WebService),
                                   canUseTrialLicense: true,
                                   licenseConfigurationProvider: "Registry");
        }
    }
}
