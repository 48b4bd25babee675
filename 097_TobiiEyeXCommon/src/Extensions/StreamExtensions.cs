using System.IO;
using System.Text;

namespace Tobii.EyeX.Common.Extensions
{
    /// <summary>
    /// Strings as an int32 byte count followed by their UTF-8 bytes.
    /// </summary>
    public static class StreamExtensions
    {
        public static void WriteUTF8String(this BinaryWriter writer, string value)
        {
            var bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
            writer.Write(bytes.Length);
            writer.Write(bytes);
        }

        public static string ReadUTF8String(this BinaryReader reader)
        {
            var length = reader.ReadInt32();
            return Encoding.UTF8.GetString(reader.ReadBytes(length));
        }
    }
}
