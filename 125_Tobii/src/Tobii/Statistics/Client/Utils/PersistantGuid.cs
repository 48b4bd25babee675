/*
 * Keeps one GUID stable across runs by storing it in a file: a read takes it from memory, else the
 * file, else the given fallback, else a new GUID, and writes any value not read from the file back
 * to it.
 */
using System;
using Tobii.Statistics.Client.Common.Infrastructure;

namespace Tobii.Statistics.Client.Utils
{
    public class PersistantGuid
    {
        private readonly ILogger _logger;
        private readonly IFile _file;
        private readonly Guid _fallback;

        private Guid _guid = Guid.Empty;

        public PersistantGuid(ILogger logger, IFile file, Guid fallback)
        {
            _logger = logger;
            _file = file;
            _fallback = fallback;
        }

        /// <summary>
        /// Guid.Empty means not yet known; if storing fails, a fallback stays cached though Empty
        /// is returned once, while a generated GUID leaves Empty so the next read tries again.
        /// </summary>
        private Guid ProduceGUID()
        {
            if (_guid != Guid.Empty) return _guid;

            _guid = LoadGuidFromFile();

            /* Load from file */
            if(_guid != Guid.Empty)
            {
                return _guid;
            }

            /* No guid found in file */
            _guid = _fallback;

            /* Do we have a fallback? Persist it! */
            if (_guid != Guid.Empty)
            {
                return StoreNewGuid(_guid);
            }

            /* No guid in file, and no fallback. Generate one and store it */
            _guid = StoreNewGuid(Guid.NewGuid());
            return _guid;
        }

        public Guid Guid
        {
            get
            {
                return ProduceGUID();
            }
            set
            {
                // Writes only the file; a GUID already cached is still what the getter returns.
                StoreNewGuid(value);
            }
        }

        private Guid LoadGuidFromFile()
        {
            try
            {
                var fileContents = _file.ReadLine();
                return System.Guid.Parse(fileContents);
            }
            catch(Exception)
            {

            }

            // Any read or parse failure counts as no stored GUID.
            return Guid.Empty;
        }

        private Guid StoreNewGuid(Guid newUUID)
        {
            try
            {
                // Deleting first leaves the file holding only the new value.
                _file.Delete();
                _file.WriteString(newUUID.ToString());
            }
            catch(Exception e)
            {
                _logger.Warning("Unable to store uuid to " + _file + ". " + e.Message);
                return Guid.Empty;
            }

            return newUUID;
        }
    }
}
