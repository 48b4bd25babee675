/*
 * Base class for AES-encrypting file writers. It wraps the FileWriter stream in an encrypting
 * CryptoStream keyed by a GUID's 16 bytes, the same derivation CryptoReader uses. Subclasses write
 * plaintext to Stream.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Tobii.Statistics.Client.Utils.IO.Session.File;

namespace Tobii.Statistics.Client.Utils.IO.Session.Crypyo
{
    public class CryptoWriter : FileWriter
    {
        private readonly CryptoStream _cryptoStream;

        private static ICryptoTransform CreateEncryptor(Guid guid)
            =>
                new AesManaged().CreateEncryptor(guid.ToByteArray(), new byte[16]);

        protected CryptoWriter(string fileName, Guid key) : base(fileName)
        {
            _cryptoStream = new CryptoStream(Stream, CreateEncryptor(key), CryptoStreamMode.Write);
            Stream = _cryptoStream;
        }

        public override void Dispose()
        {
            // Disposing the CryptoStream writes the final padded block. It must run before
            // base.Dispose closes the file, or the tail of the ciphertext is lost.
            _cryptoStream.Dispose();
            base.Dispose();
        }
    }
}
