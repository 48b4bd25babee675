/*
 * Reports whether the machine's DNS domain name equals a fixed domain string. The answer is worked
 * out on first use and cached in a nullable field for the rest of the process.
 */
using System.Net.NetworkInformation;

namespace Tobii.EyeX.Common.Utils
{
    public static class DomainHelper
    {
        private static bool? _isTobiiComputer;
        public static bool IsTobiiComputer
        {
            get
            {
                if (_isTobiiComputer != null)
                    return _isTobiiComputer.Value;

                // A failure while reading the network properties counts as no match. That result
                // is cached too, so the lookup is not retried.
                try
                {
                    var properties = IPGlobalProperties.GetIPGlobalProperties();
                    _isTobiiComputer = properties.DomainName == ComputerTobiiIntra;
                }
                catch (System.Exception)
                {
                    _isTobiiComputer = false;
                }

                return _isTobiiComputer.Value;
            }
        }

        private static readonly string ComputerTobiiIntra = "tobii.intra";
    }
}
