/*
 * Writes an encrypted MessagePack session file. Callers must call Initialize exactly once before
 * any Write, because the reader unpacks the header first. The file holds complete ciphertext only
 * after Dispose writes the final cipher block.
 */
using System;
using MsgPack.Serialization;
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Common.Sessions;
using Tobii.Statistics.Client.Utils.IO.Session.Crypyo;

namespace Tobii.Statistics.Client.Utils.IO.Session.MessagePack
{
    public class MsgPackFileWriter : CryptoWriter, ISessionFileWriter
    {
        private readonly MessagePackSerializer<MsgPackEntry> _entrySerializer;

        public MsgPackFileWriter(string fileName, Guid userGuid) : base(fileName, userGuid)
        {
            _entrySerializer = MessagePackSerializer.Get<MsgPackEntry>();
        }

        public void Initialize(ISessionHeader header)
        {
            var headerSerializer = MessagePackSerializer.Get<MsgPackHeader>();
            headerSerializer.Pack(Stream, new MsgPackHeader(header));
        }

        public void Write(Entry entry)
        {
            _entrySerializer.Pack(Stream, MsgPackEntry.Create(entry));
            // Flush pushes buffered data through the stream chain. It does not finalize
            // encryption, so a block still pending in the CryptoStream stays there.
            if (Flush)
                Stream.Flush();
        }

        public bool Flush { get; set; }
    }
}
