namespace Tobii.EyeX.Common.Licensing
{
    /// <summary>
    /// Checks an application's API key and reads the licence it carries; throws when the key does
    /// not verify.
    /// </summary>
    public interface ILicenseService
    {
        WebLicense VerifyAndExtractLicenseFromApiKey(string apiKey);
    }
}
