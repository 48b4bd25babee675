// Stand-in for the licence library's reply types (QlmLicenseLib: ILicenseInfo, LicenseInfo, ReturnStatus,
// IQlmProductInfo, EStoreKeysTo): what QlmLicense.ParseResults reads out of a server reply.
namespace QlmLicenseLib
{
    public enum ReturnStatus
    {
        eqlmSuccess,
        eqlmFailure
    }

    public enum EStoreKeysTo
    {
        eqlmStoreAsGlobalValues,
        eqlmStoreInSpecificFile
    }

    public interface ILicenseInfo
    {
        ReturnStatus Status { get; set; }
        string InfoMessage { get; set; }
        string ErrorMessage { get; set; }
        string ActivationKey { get; set; }
        string ComputerKey { get; set; }
        string RegisteredComputerID { get; set; }
        string RegisteredComputerName { get; set; }
    }

    public class LicenseInfo : ILicenseInfo
    {
        public ReturnStatus Status { get; set; }
        public string InfoMessage { get; set; }
        public string ErrorMessage { get; set; }
        public string ActivationKey { get; set; }
        public string ComputerKey { get; set; }
        public string RegisteredComputerID { get; set; }
        public string RegisteredComputerName { get; set; }
    }

    public interface IQlmProductInfo
    {
        System.DateTime ReleaseDate { get; }
    }
}
