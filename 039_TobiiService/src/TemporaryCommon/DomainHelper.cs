/*
 * Decides once per process whether the machine's network domain equals one fixed name, and caches
 * the answer in a nullable field.
 */
using System;
using System.Net.NetworkInformation;

namespace Tobii.Service.TemporaryCommon
{
    public static class DomainHelper
    {
        /// <summary>
        /// Null means not yet computed; after the first read of the property it always holds a
        /// value.
        /// </summary>
        private static bool? _isTobiiComputer;

        public static bool IsTobiiComputer
        {
            get
            {
                if (_isTobiiComputer.HasValue)
                {
                    return _isTobiiComputer.Value;
                }

                // A failure while reading network properties is cached as false, so later reads do
                // not retry the lookup.
                try
                {
                    var ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
                    _isTobiiComputer = ipGlobalProperties.DomainName == "corp.example";
                }
                catch (Exception)
                {
                    _isTobiiComputer = false;
                }

                return _isTobiiComputer.Value;
            }
        }
    }
}
