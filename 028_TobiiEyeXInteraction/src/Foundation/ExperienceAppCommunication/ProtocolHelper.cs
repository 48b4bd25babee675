/*
 * Reports whether a custom URI scheme is registered for the current user by looking for a key
 * named after the scheme, with colons removed, under Software\Classes; a null or empty name or a
 * missing Classes key gives false.
 */
using Tobii.Tech.NETCommon.Registry;

namespace Tobii.EyeX.Interaction.Foundation.ExperienceAppCommunication
{
    public static class ProtocolHelper
    {
        public static bool ProtocolExists(string protocolName)
        {
            if (string.IsNullOrEmpty(protocolName))
            {
                return false;
            }

            var deviceService = protocolName.Replace(":", string.Empty); //registry protocols do not contain ':'

            using (var classes = RegistryHelper.OpenSubkeyOfCurrentUser("Software\\Classes"))
            {
                if (classes != null)
                {
                    if (classes.HasSubKey(deviceService)) //Added to support custom URI scheme
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
