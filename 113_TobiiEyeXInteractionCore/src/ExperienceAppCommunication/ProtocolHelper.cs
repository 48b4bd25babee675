/*
 * Reports whether a URI protocol is registered for the current user, by looking for its subkey
 * under Software\Classes. Null, empty, or a missing key gives false.
 */
using Tobii.Tech.NETCommon.Registry;

namespace Tobii.EyeX.Interaction.Core.ExperienceAppCommunication
{
    public static class ProtocolHelper
    {
        public static bool ProtocolExists(string protocolName)
        {
            if (string.IsNullOrEmpty(protocolName))
            { 
                return false;
            }

            // Removes every colon, so "name:" is looked up as subkey "name".
            var protocol = protocolName.Replace(":", string.Empty);

            using (var registryKey = RegistryHelper.OpenSubkeyOfCurrentUser(@"Software\Classes"))
            {
                if (registryKey != null && registryKey.HasSubKey(protocol))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
