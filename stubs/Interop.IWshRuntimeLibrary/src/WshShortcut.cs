// Stands in for the shortcut object of the Windows Script Host object model (COM, wshom.ocx): reads and writes
// .lnk files in the shell link binary file format.
namespace IWshRuntimeLibrary
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Text;

    internal sealed class WshShortcut : IWshShortcut
    {
        private const uint HeaderSize = 0x4C;
        private const uint HasLinkTargetIdList = 0x01;
        private const uint HasLinkInfo = 0x02;
        private const uint HasName = 0x04;
        private const uint HasRelativePath = 0x08;
        private const uint HasWorkingDir = 0x10;
        private const uint HasArguments = 0x20;
        private const uint HasIconLocation = 0x40;
        private const uint IsUnicode = 0x80;
        private const uint VolumeIdAndLocalBasePath = 0x01;
        private const uint EnvironmentVariableDataBlock = 0xA0000001;
        private const uint LinkInfoHeaderSize = 0x24;
        private const uint DriveFixed = 3;
        private const uint ShowNormal = 1;

        private static readonly Guid LinkClsid = new Guid("00021401-0000-0000-C000-000000000046");

        private readonly string _path;
        private string _iconPath = string.Empty;
        private int _iconIndex;

        public WshShortcut(string path)
        {
            _path = path;
            TargetPath = string.Empty;
            Arguments = string.Empty;
            WorkingDirectory = string.Empty;
            if (File.Exists(path))
            {
                Read();
            }
        }

        public string TargetPath { get; set; }

        public string Arguments { get; set; }

        public string WorkingDirectory { get; set; }

        public string IconLocation
        {
            get { return _iconPath + "," + _iconIndex.ToString(CultureInfo.InvariantCulture); }
            set
            {
                var location = value ?? string.Empty;
                var comma = location.LastIndexOf(',');
                int index;
                if (comma >= 0 && int.TryParse(location.Substring(comma + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out index))
                {
                    _iconPath = location.Substring(0, comma);
                    _iconIndex = index;
                }
                else
                {
                    _iconPath = location;
                    _iconIndex = 0;
                }
            }
        }

        public void Save()
        {
            using (var writer = new BinaryWriter(File.Create(_path)))
            {
                var flags = IsUnicode | (TargetPath.Length > 0 ? HasLinkInfo : 0) | (WorkingDirectory.Length > 0 ? HasWorkingDir : 0)
                            | (Arguments.Length > 0 ? HasArguments : 0) | (_iconPath.Length > 0 ? HasIconLocation : 0);

                writer.Write(HeaderSize);
                writer.Write(LinkClsid.ToByteArray());
                writer.Write(flags);
                writer.Write(0u); // file attributes
                writer.Write(0L); // creation time
                writer.Write(0L); // access time
                writer.Write(0L); // write time
                writer.Write(0u); // file size
                writer.Write(_iconIndex);
                writer.Write(ShowNormal);
                writer.Write((ushort)0); // hot key
                writer.Write((ushort)0);
                writer.Write(0u);
                writer.Write(0u);

                if ((flags & HasLinkInfo) != 0)
                {
                    WriteLinkInfo(writer, TargetPath);
                }

                foreach (var text in new[] { WorkingDirectory, Arguments, _iconPath })
                {
                    if (text.Length > 0)
                    {
                        writer.Write((ushort)text.Length);
                        writer.Write(Encoding.Unicode.GetBytes(text));
                    }
                }

                writer.Write(0u); // no extra data
            }
        }

        private static void WriteLinkInfo(BinaryWriter writer, string localBasePath)
        {
            var volumeId = new byte[0x11];
            BitConverter.GetBytes(0x11u).CopyTo(volumeId, 0);
            BitConverter.GetBytes(DriveFixed).CopyTo(volumeId, 4);
            BitConverter.GetBytes(0x10u).CopyTo(volumeId, 12); // volume label offset: an empty label
            var ansiPath = Terminated(Encoding.Default, localBasePath);
            var ansiSuffix = Terminated(Encoding.Default, string.Empty);
            var unicodePath = Terminated(Encoding.Unicode, localBasePath);
            var unicodeSuffix = Terminated(Encoding.Unicode, string.Empty);

            var volumeIdOffset = LinkInfoHeaderSize;
            var pathOffset = volumeIdOffset + (uint)volumeId.Length;
            var suffixOffset = pathOffset + (uint)ansiPath.Length;
            var unicodePathOffset = suffixOffset + (uint)ansiSuffix.Length;
            var unicodeSuffixOffset = unicodePathOffset + (uint)unicodePath.Length;
            var size = unicodeSuffixOffset + (uint)unicodeSuffix.Length;

            writer.Write(size);
            writer.Write(LinkInfoHeaderSize);
            writer.Write(VolumeIdAndLocalBasePath);
            writer.Write(volumeIdOffset);
            writer.Write(pathOffset);
            writer.Write(0u); // no network location
            writer.Write(suffixOffset);
            writer.Write(unicodePathOffset);
            writer.Write(unicodeSuffixOffset);
            writer.Write(volumeId);
            writer.Write(ansiPath);
            writer.Write(ansiSuffix);
            writer.Write(unicodePath);
            writer.Write(unicodeSuffix);
        }

        private static byte[] Terminated(Encoding encoding, string text)
        {
            return encoding.GetBytes(text + "\0");
        }

        private void Read()
        {
            var data = File.ReadAllBytes(_path);
            if (data.Length < HeaderSize || BitConverter.ToUInt32(data, 0) != HeaderSize)
            {
                throw new IOException("Not a shortcut file: " + _path);
            }

            var flags = BitConverter.ToUInt32(data, 20);
            _iconIndex = BitConverter.ToInt32(data, 56);
            var position = (int)HeaderSize;

            if ((flags & HasLinkTargetIdList) != 0)
            {
                position += 2 + BitConverter.ToUInt16(data, position);
            }

            if ((flags & HasLinkInfo) != 0)
            {
                TargetPath = ReadLinkInfoPath(data, position);
                position += (int)BitConverter.ToUInt32(data, position);
            }

            var unicode = (flags & IsUnicode) != 0;
            ReadStringData(data, ref position, unicode, (flags & HasName) != 0);
            ReadStringData(data, ref position, unicode, (flags & HasRelativePath) != 0);
            WorkingDirectory = ReadStringData(data, ref position, unicode, (flags & HasWorkingDir) != 0);
            Arguments = ReadStringData(data, ref position, unicode, (flags & HasArguments) != 0);
            _iconPath = ReadStringData(data, ref position, unicode, (flags & HasIconLocation) != 0);

            // A target given only with environment variables (no local path) is in an extra block.
            while (position + 8 <= data.Length && TargetPath.Length == 0)
            {
                var blockSize = (int)BitConverter.ToUInt32(data, position);
                if (blockSize < 8)
                {
                    break;
                }

                if (BitConverter.ToUInt32(data, position + 4) == EnvironmentVariableDataBlock && position + 8 + 260 + 520 <= data.Length)
                {
                    TargetPath = ReadTerminated(data, position + 8 + 260, Encoding.Unicode);
                }

                position += blockSize;
            }
        }

        private static string ReadLinkInfoPath(byte[] data, int start)
        {
            var headerSize = BitConverter.ToUInt32(data, start + 4);
            var linkInfoFlags = BitConverter.ToUInt32(data, start + 8);
            if ((linkInfoFlags & VolumeIdAndLocalBasePath) == 0)
            {
                return string.Empty;
            }

            if (headerSize >= LinkInfoHeaderSize)
            {
                return ReadTerminated(data, start + (int)BitConverter.ToUInt32(data, start + 28), Encoding.Unicode)
                       + ReadTerminated(data, start + (int)BitConverter.ToUInt32(data, start + 32), Encoding.Unicode);
            }

            return ReadTerminated(data, start + (int)BitConverter.ToUInt32(data, start + 16), Encoding.Default)
                   + ReadTerminated(data, start + (int)BitConverter.ToUInt32(data, start + 24), Encoding.Default);
        }

        private static string ReadStringData(byte[] data, ref int position, bool unicode, bool isPresent)
        {
            if (!isPresent)
            {
                return string.Empty;
            }

            var count = BitConverter.ToUInt16(data, position);
            var length = unicode ? count * 2 : count;
            var text = (unicode ? Encoding.Unicode : Encoding.Default).GetString(data, position + 2, length);
            position += 2 + length;
            return text;
        }

        private static string ReadTerminated(byte[] data, int offset, Encoding encoding)
        {
            var width = encoding == Encoding.Unicode ? 2 : 1;
            var end = offset;
            while (end + width <= data.Length && (data[end] != 0 || (width == 2 && data[end + 1] != 0)))
            {
                end += width;
            }

            return encoding.GetString(data, offset, end - offset);
        }
    }
}
