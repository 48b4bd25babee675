/*
 * Reads an encrypted MessagePack session file. The decrypting stream holds one header followed by
 * a run of entry records. The header is unpacked in the constructor, so a wrong key or a corrupt
 * header fails construction, and the file is released before the rethrow. Entries are read later,
 * on demand.
 */
using System;
using System.Collections.Generic;
using MsgPack;
using MsgPack.Serialization;
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Common.Sessions;
using Tobii.Statistics.Client.Utils.IO.Session.Crypyo;

namespace Tobii.Statistics.Client.Utils.IO.Session.MessagePack
{
    public class MsgPackFileReader : CryptoReader
    {
        private readonly MessagePackSerializer<MsgPackEntry> _entrySerializer;
        private readonly ISessionHeader _header;
        private List<Entry> _entries;

        public MsgPackFileReader(string fileName, Guid userGuid) : base(fileName, userGuid)
        {
            var headerSerializer = MessagePackSerializer.Get<MsgPackHeader>();
            _entrySerializer = MessagePackSerializer.Get<MsgPackEntry>();

            try
            {
                _header = headerSerializer.Unpack(Stream).SessionInformation();
            }
            catch (Exception)
            {
                Dispose();
                throw;
            }
        }

        public ISessionHeader Header => _header;

        /// <summary>
        /// The stream is forward-only and is consumed by the first call. The result is therefore
        /// cached, and every later call returns the same list instance.
        /// </summary>
        public IList<Entry> Entries()
        {
            if (_entries != null)
                return _entries;

            _entries = new List<Entry>();
            // The loop reads until any exception, which means end of stream or a damaged record. A
            // partial trailing entry is dropped silently, and earlier entries are kept.
            while (true)
                try
                {
                    _entries.Add(_entrySerializer.Unpack(Stream).Entry());
                }
                catch
                {
                    break;
                }
            return _entries;
        }
    }
}
