/*
 * Base class that opens a file for reading and exposes it through the protected Stream field.
 * Subclasses may wrap that field in another stream.
 */
using System;
using System.IO;

namespace Tobii.Statistics.Client.Utils.IO.Session.File
{
    public abstract class FileReader : IDisposable
    {
        private readonly string _fileName;
        private FileStream _file;
        protected Stream Stream;

        protected FileReader(string fileName)
        {
            _fileName = fileName;
            try
            {
                // FileShare.ReadWrite lets the file be read while a writer still holds it open.
                _file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            }
            catch (Exception)
            {
                // When the FileStream constructor throws, _file is still null and Dispose does
                // nothing. The exception is rethrown.
                Dispose();
                throw;
            }
            Stream = _file;
        }

        public virtual void Dispose()
        {
            // The null check and reset make repeated Dispose calls harmless.
            if (_file != null)
            {
                _file.Dispose();
                _file = null;
            }
        }
    }
}
