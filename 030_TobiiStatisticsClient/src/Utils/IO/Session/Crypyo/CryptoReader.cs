/*
 * Base class for readers of AES-encrypted files. It opens the file through FileReader, then
 * replaces the shared Stream with a decrypting CryptoStream, so subclasses read plaintext
 * directly. The key is the 16 bytes of a GUID, which matches AES-128. CryptoWriter derives the key
 * the same way, so its files can be read here.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Tobii.Statistics.Client.Utils.IO.Session.File;
using Tobii.Statistics.Client.Utils.IO.Session.MessagePack;

namespace Tobii.Statistics.Client.Utils.IO.Session.Crypyo
{
    public class CryptoReader : FileReader
    {
        private CryptoStream _cryptoStream;

        protected CryptoReader(string fileName, Guid key) : base(fileName)
        {
            try
            {
                _cryptoStream = new CryptoStream(Stream, CreateDecryptor(key), CryptoStreamMode.Read);
            }
            catch (Exception)
            {
                // If creating the transform fails, the file handle FileReader opened is released
                // before the exception leaves the constructor.
                Dispose();
                throw;
            }
            Stream = _cryptoStream;
        }

        private static ICryptoTransform CreateDecryptor(Guid guid)
            =>
                new AesManaged().CreateDecryptor(guid.ToByteArray(), new byte[16]);

        public override void Dispose()
        {
            if (_cryptoStream != null)
            {
                // Errors are swallowed here, for example a padding error on a truncated final
                // block, so base.Dispose still closes the file.
                try
                {
                    _cryptoStream.Dispose();
                }
                catch (Exception)
                {
                }
                _cryptoStream = null;
            }
            base.Dispose();
        }
    }
}
