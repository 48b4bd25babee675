// Stands in for the native firmware package parser (tobii_service_utils). A stand-in package (*.tobiipkg) is a text
// file of "name=value" lines; platform_type and firmware_version are the ones read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Tobii.FirmwareUpgrade.Net
{
    public static class NativeMethods
    {
        /// <summary>Writes the package's platform type, UTF-8 and zero-terminated, into the buffer.</summary>
        public static int tobii_service_utils_parse_platform_type(string packagePath, IntPtr buffer, uint bufferSize) =>
            WriteValue(packagePath, "platform_type", buffer, bufferSize);

        /// <summary>Writes the package's firmware version, UTF-8 and zero-terminated, into the buffer.</summary>
        public static int tobii_service_utils_parse_firmware_version(string packagePath, IntPtr buffer, uint bufferSize) =>
            WriteValue(packagePath, "firmware_version", buffer, bufferSize);

        internal static Dictionary<string, string> ReadPackage(string packagePath)
        {
            if (string.IsNullOrEmpty(packagePath) || !File.Exists(packagePath))
            {
                return null;
            }
            var values = new Dictionary<string, string>();
            foreach (var line in File.ReadAllLines(packagePath))
            {
                var separator = line.IndexOf('=');
                if (separator > 0)
                {
                    values[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
                }
            }
            return values;
        }

        /// <summary>Returns 0, or -1 when the package or the value is missing (the buffer then holds an empty string).</summary>
        private static int WriteValue(string packagePath, string name, IntPtr buffer, uint bufferSize)
        {
            if (buffer == IntPtr.Zero || bufferSize == 0)
            {
                return -1;
            }
            string value = null;
            var found = ReadPackage(packagePath)?.TryGetValue(name, out value) == true;
            var bytes = Encoding.UTF8.GetBytes(found ? value : string.Empty);
            var length = Math.Min(bytes.Length, (int)bufferSize - 1);
            Marshal.Copy(bytes, 0, buffer, length);
            Marshal.WriteByte(buffer, length, 0);
            return found ? 0 : -1;
        }
    }
}
