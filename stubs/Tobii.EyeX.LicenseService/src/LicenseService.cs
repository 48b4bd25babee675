// Stands in for the licence service that verifies a web application's API key and reads its licence: there is
// none on this machine, so every key is refused.
using System;

namespace Tobii.EyeX.Common.Licensing
{
    public class LicenseService : ILicenseService
    {
        public WebLicense VerifyAndExtractLicenseFromApiKey(string apiKey)
        {
            throw new InvalidOperationException("No licence service: the API key cannot be verified.");
        }
    }
}
