/*
 * Converts between string and SecureString in both directions.
 */
namespace ZalreRia.SharedComponents.WordPrediction.Utilities
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security;

    public static class SecurityExtensions
    {
        public static SecureString AsSecureString(this string source)
        {
            // Null, empty or whitespace-only input gives null rather than an empty SecureString.
            if (string.IsNullOrWhiteSpace(source))
            {
                return null;
            }
            var result = new SecureString();
            foreach (var c in source)
            {
                result.AppendChar(c);
            }

            // Made read-only so the returned value cannot be appended to or changed.
            result.MakeReadOnly();
            return result;
        }

        public static string AsString(this SecureString value)
        {
            IntPtr convertedString = IntPtr.Zero;
            try
            {
                // Copies the contents into unmanaged memory as UTF-16; the finally block zeroes
                // and frees that buffer even if reading it back fails, and a null SecureString
                // makes this call throw ArgumentNullException.
                convertedString = Marshal.SecureStringToGlobalAllocUnicode(value);
                return Marshal.PtrToStringUni(convertedString);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(convertedString);
            }
        }
    }
}
