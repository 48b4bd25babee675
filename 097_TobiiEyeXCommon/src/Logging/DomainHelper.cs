/*
 * Reports whether the machine's network domain equals one fixed name, checking on first read and
 * then answering from a cache for the rest of the process.
 */
using System;
using System.Net.NetworkInformation;

namespace Tobii.EyeX.Common.Logging
{
    public static class DomainHelper
    {
        private static bool? _isTobiiComputer;

        public static bool IsTobiiComputer
        {
            get
            {
                // Null means not yet checked, so the lookup runs only until a result is stored.
                if (_isTobiiComputer == null)
                {
                    try
                    {
                        var props = IPGlobalProperties.GetIPGlobalProperties();
                        _isTobiiComputer = props.DomainName == "vendor.example";
                    }
                    catch (Exception) // Ignore
                    {
                        // Any failure reading network properties counts as no match, and that
                        // answer is cached too.
                        _isTobiiComputer = false;
                    }
                }
                return (bool)_isTobiiComputer;
            }
        }
    }
}
