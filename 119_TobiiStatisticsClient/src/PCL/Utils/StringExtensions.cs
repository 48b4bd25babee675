/*
 * Hashes a string's UTF-8 bytes with SHA-1 and returns Base64, always 28 characters; a null input
 * throws from GetBytes.
 */
using System;
using System.Text;
using PCLCrypto;

namespace Tobii.Statistics.Client.PCL.Utils
{
    public static class StringExtensions
    {
        public static string GetHashFromKey(this string trackerId)
        {
            var bytes = Encoding.UTF8.GetBytes(trackerId);
            return Convert.ToBase64String(PCLCrypto.WinRTCrypto.HashAlgorithmProvider.OpenAlgorithm(HashAlgorithm.Sha1).HashData(bytes));
        }
    }
}
