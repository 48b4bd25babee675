using System;
using System.IO;
using System.Reflection;
using System.Linq;
using System.Text;

namespace Tobii.EyeX.EyeTracking.StreamEngine
{
    public sealed class LicenseKeyHelper
    {
        private const string LicenseKeyResourceName = "se_license_key_interaction_engine";

        /// <summary>
        /// Returns the key from the first embedded resource whose name ends with the resource name.
        /// It returns an empty string when no such resource exists or reading it fails, and never
        /// throws for those listed errors.
        /// </summary>
        public static string GetLicenseKey()
        {
            Assembly assembly = Assembly.GetAssembly(typeof(LicenseKeyHelper));
            var assemblyResources = assembly.GetManifestResourceNames();

            string wantedResource =
                assemblyResources.FirstOrDefault(r => r.EndsWith(LicenseKeyResourceName));

            if (!String.IsNullOrWhiteSpace(wantedResource))
            {
                try
                {
                    var resourceStream = assembly.GetManifestResourceStream(wantedResource);
                    if (null == resourceStream)
                    {
                        return String.Empty;
                    }

                    // The resource is read as UTF-16 (Encoding.Unicode); a key stored in another
                    // encoding would come back garbled.
                    return new StreamReader(resourceStream, Encoding.Unicode).ReadToEnd();
                }
                catch (OutOfMemoryException) { } // no memory to get the stream
                catch (IOException) { } // any io error
                catch (ArgumentException) { } // could happen if the resource does not exist
                catch (BadImageFormatException) { } // should not happen at all but try to catch that too
                catch (NotImplementedException) { }
            }

            return string.Empty;
        }
    }
}
