/*
 * Writes a string to a named value under a registry key obtained through the helper's CreateSubKey
 * and reports the outcome as a response. Any exception becomes a logged warning and a failed
 * response carrying the exception message.
 */
using Microsoft.Win32;
using System;
using System.Security;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.Registry;

namespace Tobii.EyeX.Core.RegistryWrite
{
    public class RegistryWriter : IRegistryWriter
    {
        public RegistryWriteResponse SetKey(RegistryHive hive, RegistryView view, string key, string field, string value)
        {
            try
            {
                using (var regKey = RegistryHive32Helper.CreateSubKey(hive, view, key))
                {
                    // If the helper returns null, nothing is written, yet success is still
                    // reported.
                    regKey?.SetValue(field, value);
                }
            }
            catch (Exception e)
            {
                this.LogWarning($"Couldn't set {key}/{field}", e);

                return new RegistryWriteResponse(false, e.Message);
            }

            return new RegistryWriteResponse(true, string.Empty);
        }
    }
}
