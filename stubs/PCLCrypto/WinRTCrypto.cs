// Stands in for the PCLCrypto package (not served): the hash provider the statistics client calls
// (WinRTCrypto.HashAlgorithmProvider.OpenAlgorithm(...).HashData(...)), over System.Security.Cryptography.
using System;

namespace PCLCrypto
{
    public enum HashAlgorithm
    {
        Sha1
    }

    public static class WinRTCrypto
    {
        public static HashAlgorithmProvider HashAlgorithmProvider { get; } = new HashAlgorithmProvider();
    }

    public class HashAlgorithmProvider
    {
        public HashAlgorithmInstance OpenAlgorithm(HashAlgorithm algorithm)
        {
            if (algorithm != HashAlgorithm.Sha1)
                throw new ArgumentOutOfRangeException(nameof(algorithm));
            return new HashAlgorithmInstance();
        }
    }

    public class HashAlgorithmInstance
    {
        internal HashAlgorithmInstance()
        {
        }

        public byte[] HashData(byte[] data)
        {
            using (var sha1 = System.Security.Cryptography.SHA1.Create())
                return sha1.ComputeHash(data);
        }
    }
}
