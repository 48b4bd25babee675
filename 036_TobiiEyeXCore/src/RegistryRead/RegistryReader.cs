/*
 * Reads one named value from a registry key in the given hive and view and returns it as text. Any
 * exception becomes a logged warning and a failed response carrying the exception message instead
 * of propagating.
 */
using Microsoft.Win32;
using System;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.Registry;

namespace Tobii.EyeX.Core.RegistryRead
{
    public class RegistryReader : IRegistryReader
    {
        public RegistryReadResponse GetKey(RegistryHive hive, RegistryView view, string key, string field)
        {
            var resultAsString = string.Empty;
           
            try
            {
                using (var regKey = RegistryHive32Helper.OpenSubKey(hive, view, key, false))
                {
                    // A missing key or a missing value leaves the result null, while the response
                    // still reports success.
                    resultAsString = regKey?.GetValue(field)?.ToString();
                }
            }
            catch (Exception e)
            {
                this.LogWarning($"Couldn't get {key}/{field}", e);

                return new RegistryReadResponse( false,resultAsString ,e.Message );
            }

            return new RegistryReadResponse(true, resultAsString, string.Empty );
        }
    }
}
