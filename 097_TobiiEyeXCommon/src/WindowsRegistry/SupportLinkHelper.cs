/*
 * Reads support and FAQ addresses from a machine-wide registry key, falling back to built-in
 * defaults when the key or value is absent or not text. Both methods take the same steps: open the
 * key, read one value, close the key, then check the type.
 */
using System;
using Microsoft.Win32;

namespace Tobii.EyeX.Common.WindowsRegistry
{
    public static class SupportLinkHelper
    {
        private const string SupportLinkPath = "SOFTWARE\\Tobii";
        private const string DefaultSupportLink = @"http://www.vendor.example/support/";
        private const string DefaultFaqLink = @"http://www.vendor.example/support/";

        public static string GetSupportLink()
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(SupportLinkPath);
            if(key == null)
            {
                return DefaultSupportLink;
            }

            object linkObject = key.GetValue("SupportLink");
            // Closing before the type check means the key is released on both return paths below.
            key.Close();

            // A missing value reads as null, which fails this test, so absent and non-string
            // values both yield the default.
            if(!(linkObject is string))
            {
                return DefaultSupportLink;
            }
            return Convert.ToString(linkObject);
        }

        public static string GetFaqLink()
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(SupportLinkPath);
            if(key == null)
            {
                return DefaultFaqLink;
            }

            // Same steps as GetSupportLink, reading a different value name.
            object linkObject = key.GetValue("FaqLink");
            key.Close();

            if(!(linkObject is string))
            {
                return DefaultFaqLink;
            }
            return Convert.ToString(linkObject);
        }
    }
}
