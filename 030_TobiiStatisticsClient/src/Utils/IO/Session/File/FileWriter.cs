/*
 * Base class that creates the target file, truncating any existing one, and exposes it through the
 * protected Stream. Subclasses may wrap that stream. FileShare.ReadWrite lets readers open the
 * file while it is being written.
 */
using System;
using System.IO;

namespace Tobii.Statistics.Client.Utils.IO.Session.File
{
    public abstract class FileWriter : IDisposable
    {
        private readonly FileStream _file;
        protected Stream Stream;

        protected FileWriter(string fileName)
        {
            _file = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
            Stream = _file;
        }

        public virtual void Dispose()
        {
            _file.Dispose();
        }
    }
}
