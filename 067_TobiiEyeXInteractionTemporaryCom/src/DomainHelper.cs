namespace Tobii.EyeX.Interaction.TemporaryCommon
{
    using System;
    using System.Net.NetworkInformation;

    /// <summary>
    /// Helpers for checking the domain
    /// </summary>
    public static class DomainHelper
    {
        /// <summary>
        /// A flag to indicate if we are running on a Tobii Computer (i.e. the domain will be correct for our internal computers) 
        /// </summary>
        public static bool IsTobiiComputer
        {
            get
            {
                // The domain is looked up once per process and cached. Later reads never query it
                // again.
                if (_isTobiiComputer == null)
                {
                    try
                    {
                        var ipProperties = IPGlobalProperties.GetIPGlobalProperties();
                        // This is an ordinal, case-sensitive comparison against the whole domain
                        // name.
                        _isTobiiComputer = ipProperties.DomainName == "corp.example";
                    }
                    catch (Exception)
                    {
                        // Any lookup failure counts as false, and that result is cached too.
                        _isTobiiComputer = false;
                    }
                }

                return _isTobiiComputer.Value;
            }
        }

        /// <summary>
        /// Override IsTobiiComputer to return true. Should only be used during tests.
        /// </summary>
        public static void ConsiderAllComputersAsTobiiComputersForTests()
        {
            // This sets the cache directly, so the domain is never queried afterwards.
            _isTobiiComputer = true;
        }

        // NOTE: This uses the domain. We assume the domain is set based on what network we are on (LAN specific).
        // It would be better to check for LAN connection, but trying to configure it the same for Wi-Fi pushed me back to my desk.
        private static bool? _isTobiiComputer;
    }
}
