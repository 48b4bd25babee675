using System;
using System.IO;
using System.Linq;
using System.Text;
using Tobii.GazeViewer.Visualization.Export;
using Xunit;

namespace Tobii.GazeViewer.Visualization.Tests
{
    /// <summary>
    /// The part of the export that needs no WPF: the rendered JPEG frames go into the video file.
    /// </summary>
    public class VideoExportTests
    {
        [Fact]
        public void TheJpegFramesAreWrittenAsAnIndexedMotionJpegAvi()
        {
            var frames = new[] { Jpeg(101), Jpeg(64), Jpeg(77) };
            var stream = new MemoryStream();
            using (var writer = new MjpegAviWriter(stream, 320, 240, 10))
            {
                foreach (var frame in frames)
                {
                    writer.AddFrame(frame);
                }
            }

            var avi = stream.ToArray();
            Assert.Equal("RIFF", FourCc(avi, 0));
            Assert.Equal(avi.Length - 8, BitConverter.ToInt32(avi, 4));
            Assert.Equal("AVI ", FourCc(avi, 8));
            Assert.Equal(3, BitConverter.ToInt32(avi, At(avi, "avih") + 8 + 16));
            Assert.Equal("MJPG", FourCc(avi, At(avi, "strh") + 12));
            var movi = At(avi, "movi");
            var index = At(avi, "idx1");
            Assert.Equal(frames.Length * 16, BitConverter.ToInt32(avi, index + 4));
            for (var i = 0; i < frames.Length; i++)
            {
                var entry = index + 8 + i * 16;
                var chunk = movi + BitConverter.ToInt32(avi, entry + 8);
                Assert.Equal("00dc", FourCc(avi, chunk));
                Assert.Equal(frames[i].Length, BitConverter.ToInt32(avi, entry + 12));
                Assert.Equal(frames[i], avi.Skip(chunk + 8).Take(frames[i].Length).ToArray());
            }
        }

        private static byte[] Jpeg(int length)
        {
            var bytes = Enumerable.Range(0, length).Select(i => (byte)(i * 7)).ToArray();
            bytes[0] = 0xFF;
            bytes[1] = 0xD8;
            return bytes;
        }

        private static string FourCc(byte[] data, int offset)
        {
            return Encoding.ASCII.GetString(data, offset, 4);
        }

        private static int At(byte[] data, string fourCc)
        {
            var text = Encoding.ASCII.GetString(data);
            return text.IndexOf(fourCc, StringComparison.Ordinal);
        }
    }
}
