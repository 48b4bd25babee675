// Stand-in for the licence library's QlmLicense (QlmLicenseLib) together with its licence server, which
// can't be had. Every server request is answered here, and refused: activation, validation and release
// replies carry a failure status, the status is always "invalid", no feature is enabled, no product is
// known and no computer key is ever made. Keys handed to StoreKeys are kept in the current user's registry.
using System;
using System.Globalization;
using System.Xml.Linq;
using Microsoft.Win32;

namespace QlmLicenseLib
{
    public class QlmLicense : IDisposable
    {
        // Status bit for an invalid key, as the callers' status flags read it.
        private const int KeyInvalid = 0x00000008;

        private const string KeyStorePath = @"Software\QlmLicenseLib\";

        private int _productId;
        private string _productName;

        public bool EnableMultibyte { get; set; }
        public string PublicKey { get; set; }
        public EStoreKeysTo StoreKeysLocation { get; set; }
        public string CommunicationEncryptionKey { get; set; }
        public string DefaultWebServiceUrl { get; set; }
        public string Version { get; set; }

        public DateTime ExpiryDate => DateTime.MinValue;
        public int DaysLeft => 0;
        public bool EvaluationPerUser => false;

        public bool DefineProduct(int productId, string productName, int major, int minor, string encryptionKey, string persistenceKey)
        {
            _productId = productId;
            _productName = productName;
            Version = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", major, minor);
            return true;
        }

        public int GetStatus() => KeyInvalid;

        public int[] GetFeatures() => new int[0];

        public bool IsFeatureEnabledEx(int featureSet, int featureId) => false;

        public bool ActivateLicenseEx(string webServiceUrl, string activationKey, string computerId, string computerName,
            string version, string userData, string vendor, out string response)
        {
            response = Refusal("Activation", activationKey, computerId, computerName);
            return false;
        }

        public string ValidateLicenseEx(string computerKey, string computerId)
        {
            return string.Format(CultureInfo.InvariantCulture, "Computer key '{0}' for computer '{1}' is not valid for {2}.", computerKey, computerId, _productName);
        }

        public bool ReleaseLicense(string webServiceUrl, string activationKey, string computerId, string computerKey, out string response)
        {
            response = Refusal("Release", activationKey, computerId, computerId);
            return false;
        }

        public bool IsLicenseKeyRevoked(string webServiceUrl, string activationKey) => true;

        public bool IsIllegalComputer(string webServiceUrl, string activationKey, string computerKey, string computerId,
            string computerName, string version, out string response)
        {
            response = Refusal("Computer check", activationKey, computerId, computerName);
            return true;
        }

        public DateTime GetMaintenancePlanRenewalDate(string webServiceUrl, string activationKey) => DateTime.MinValue;

        public IQlmProductInfo GetProductInfo(string webServiceUrl, string productName, int productId, int major, int minor) => null;

        public void ParseResults(string xml, ref ILicenseInfo licenseInfo, ref string returnInfo)
        {
            returnInfo = xml;
            try
            {
                var reply = XElement.Parse(xml);
                licenseInfo.Status = (string)reply.Element("status") == "success" ? ReturnStatus.eqlmSuccess : ReturnStatus.eqlmFailure;
                licenseInfo.ActivationKey = (string)reply.Element("activationKey");
                licenseInfo.ComputerKey = (string)reply.Element("computerKey");
                licenseInfo.RegisteredComputerID = (string)reply.Element("computerId");
                licenseInfo.RegisteredComputerName = (string)reply.Element("computerName");
                licenseInfo.InfoMessage = (string)reply.Element("info");
                licenseInfo.ErrorMessage = (string)reply.Element("error");
            }
            catch (Exception ex) when (ex is ArgumentNullException || ex is System.Xml.XmlException)
            {
                licenseInfo.Status = ReturnStatus.eqlmFailure;
                licenseInfo.ErrorMessage = "The reply could not be read: " + ex.Message;
            }
        }

        public void StoreKeys(string activationKey, string computerKey)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(StoreName))
            {
                key.SetValue("ActivationKey", activationKey ?? string.Empty);
                key.SetValue("ComputerKey", computerKey ?? string.Empty);
            }
        }

        public bool ReadKeys(ref string activationKey, ref string computerKey)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(StoreName))
            {
                var storedActivationKey = key?.GetValue("ActivationKey") as string;
                if (string.IsNullOrEmpty(storedActivationKey))
                {
                    return false;
                }

                activationKey = storedActivationKey;
                computerKey = key.GetValue("ComputerKey") as string;
                return true;
            }
        }

        public void DeleteKeys()
        {
            Registry.CurrentUser.DeleteSubKeyTree(StoreName, false);
        }

        public void Dispose()
        {
        }

        private string StoreName => KeyStorePath + _productId.ToString(CultureInfo.InvariantCulture) + " " + _productName + " " + Version;

        private string Refusal(string request, string activationKey, string computerId, string computerName)
        {
            return new XElement("reply",
                new XElement("status", "refused"),
                new XElement("activationKey", activationKey),
                new XElement("computerId", computerId),
                new XElement("computerName", computerName),
                new XElement("error", string.Format(CultureInfo.InvariantCulture,
                    "{0} refused for license key '{1}': no license server is available to {2}.", request, activationKey, _productName))).ToString();
        }
    }
}
