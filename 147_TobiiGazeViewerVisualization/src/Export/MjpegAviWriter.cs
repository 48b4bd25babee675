namespace Tobii.GazeViewer.Visualization.Export
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Writes JPEG frames as a Motion-JPEG AVI video (one video stream, an index at the end). The
    /// frame count and sizes in the headers are filled in when the writer is disposed.
    /// </summary>
    public sealed class MjpegAviWriter : IDisposable
    {
        private const int AvifHasIndex = 0x10;
        private const int AviifKeyframe = 0x10;

        private readonly BinaryWriter _writer;
        private readonly int _width;
        private readonly int _height;
        private readonly List<KeyValuePair<long, int>> _index = new List<KeyValuePair<long, int>>();
        private readonly long _riffSizePosition;
        private readonly long _totalFramesPosition;
        private readonly long _lengthPosition;
        private readonly long _suggestedBufferSizePositions;
        private readonly long _moviSizePosition;
        private readonly long _moviStart;
        private int _largestFrame;
        private bool _disposed;

        public MjpegAviWriter(Stream stream, int width, int height, int framesPerSecond)
        {
            _writer = new BinaryWriter(stream, Encoding.ASCII);
            _width = width;
            _height = height;

            WriteFourCc("RIFF");
            _riffSizePosition = stream.Position;
            _writer.Write(0);
            WriteFourCc("AVI ");

            WriteFourCc("LIST");
            _writer.Write(4 + 8 + 56 + 8 + 4 + 8 + 56 + 8 + 40);
            WriteFourCc("hdrl");

            WriteFourCc("avih");
            _writer.Write(56);
            _writer.Write(1000000 / framesPerSecond);
            _writer.Write(0);
            _writer.Write(0);
            _writer.Write(AvifHasIndex);
            _totalFramesPosition = stream.Position;
            _writer.Write(0);
            _writer.Write(0);
            _writer.Write(1);
            _suggestedBufferSizePositions = stream.Position;
            _writer.Write(0);
            _writer.Write(width);
            _writer.Write(height);
            _writer.Write(new byte[16]);

            WriteFourCc("LIST");
            _writer.Write(4 + 8 + 56 + 8 + 40);
            WriteFourCc("strl");

            WriteFourCc("strh");
            _writer.Write(56);
            WriteFourCc("vids");
            WriteFourCc("MJPG");
            _writer.Write(0);
            _writer.Write((short)0);
            _writer.Write((short)0);
            _writer.Write(0);
            _writer.Write(1);
            _writer.Write(framesPerSecond);
            _writer.Write(0);
            _lengthPosition = stream.Position;
            _writer.Write(0);
            _writer.Write(0);
            _writer.Write(-1);
            _writer.Write(0);
            _writer.Write((short)0);
            _writer.Write((short)0);
            _writer.Write((short)width);
            _writer.Write((short)height);

            WriteFourCc("strf");
            _writer.Write(40);
            _writer.Write(40);
            _writer.Write(width);
            _writer.Write(height);
            _writer.Write((short)1);
            _writer.Write((short)24);
            WriteFourCc("MJPG");
            _writer.Write(width * height * 3);
            _writer.Write(new byte[16]);

            WriteFourCc("LIST");
            _moviSizePosition = stream.Position;
            _writer.Write(0);
            _moviStart = stream.Position;
            WriteFourCc("movi");
        }

        public int FrameCount
        {
            get { return _index.Count; }
        }

        public void AddFrame(byte[] jpeg)
        {
            _index.Add(new KeyValuePair<long, int>(_writer.BaseStream.Position - _moviStart, jpeg.Length));
            _largestFrame = Math.Max(_largestFrame, jpeg.Length);
            WriteFourCc("00dc");
            _writer.Write(jpeg.Length);
            _writer.Write(jpeg);
            if (jpeg.Length % 2 != 0)
            {
                _writer.Write((byte)0);
            }
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            var stream = _writer.BaseStream;
            var moviEnd = stream.Position;

            WriteFourCc("idx1");
            _writer.Write(_index.Count * 16);
            foreach (var entry in _index)
            {
                WriteFourCc("00dc");
                _writer.Write(AviifKeyframe);
                _writer.Write((int)entry.Key);
                _writer.Write(entry.Value);
            }

            var end = stream.Position;
            Patch(_riffSizePosition, (int)(end - 8));
            Patch(_moviSizePosition, (int)(moviEnd - _moviStart));
            Patch(_totalFramesPosition, _index.Count);
            Patch(_lengthPosition, _index.Count);
            Patch(_suggestedBufferSizePositions, _largestFrame + 8);
            stream.Position = end;
            _writer.Dispose();
        }

        private void Patch(long position, int value)
        {
            _writer.BaseStream.Position = position;
            _writer.Write(value);
        }

        private void WriteFourCc(string fourCc)
        {
            _writer.Write(Encoding.ASCII.GetBytes(fourCc));
        }
    }
}
