/*
 * Writes a four-byte zero placeholder at the stream's current position when constructed, then on
 * disposal seeks back and overwrites it with the byte count written since, leaving the position at
 * the stream's end.
 */
using System.IO;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.Common.Utils
{
    public class StreamSizeHelper : DisposableBase
    {
        private readonly Stream _stream;
        private readonly BinaryWriter _writer;
        private readonly long _startPosition;

        public StreamSizeHelper(Stream stream)
        {
            _stream = stream;
            _startPosition = _stream.Position;
            _writer = new BinaryWriter(stream);
            _writer.Write(0);
            _writer.Flush();
        }

        protected override void DisposeManagedResources()
        {
            var endPosition = _stream.Length;
            _stream.Position = _startPosition;
            // Uses the stream length, not the current position, so the counted data runs to the
            // stream's end; for example, start 10 and length 30 give 30 - 10 - 4 = 16.
            var dataSize = (int)(endPosition - _startPosition - 4);
            _writer.Write(dataSize);
            _stream.Position = endPosition;
            _writer.Flush();
            base.DisposeManagedResources();
        }
    }
}
