/*
 * Reads a license key stored as an embedded manifest resource in the assembly that holds this
 * helper, decoding it as UTF-16 text. A missing resource or any caught read error yields an empty
 * string.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Tobii.StreamEngine.Plugin
{
    public static class LicenseKeyHelper
    {
        private const String LicenseKeyResourceName = @"se_license_key_service";

        static public String GetLicenseKey()
        {
            Assembly plugInAssembly = Assembly.GetAssembly( typeof( LicenseKeyHelper ) );
            // Matching by suffix accepts any prefix before the resource name; if several names
            // match, the first one wins.
            String licenseFile = plugInAssembly.GetManifestResourceNames().FirstOrDefault( r => r.EndsWith( LicenseKeyResourceName ) );

            if ( !String.IsNullOrWhiteSpace( licenseFile ) )
            {
                try
                {
                    Stream dataStream = plugInAssembly.GetManifestResourceStream( licenseFile );
                    if ( null == dataStream )
                    {
                        return String.Empty;
                    }

                    // StreamReader still honours a byte order mark if the stream starts with one.
                    StreamReader reader = new StreamReader( dataStream, Encoding.Unicode );

                    return reader.ReadToEnd();
                }
                catch ( OutOfMemoryException ) { }
                catch ( IOException ) { }
                catch ( ArgumentException ) { }
                catch ( System.BadImageFormatException ) { }
                catch ( System.NotImplementedException ) { }
            }

            // Reached when no resource name matches or one of the caught exceptions occurs.
            return String.Empty;
        }

    }
}
