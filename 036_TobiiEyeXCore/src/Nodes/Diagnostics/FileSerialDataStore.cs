using System.IO;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Core.Nodes.Diagnostics
{
    /// <summary>
    /// Appends the data of each item written, one line per item, to a file through a background
    /// writer.
    /// </summary>
    public class FileSerialDataStore<T>
    {
        private readonly IDataSerializer<T> _serializer;
        private readonly ThreadedFile _file;

        public FileSerialDataStore(string fileName, IDataSerializer<T> serializer)
        {
            _serializer = serializer;
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            _file = new ThreadedFile(fileName) { IsWriting = true };
        }

        public void Write(ITimestampedData<T> item)
        {
            _file.Write(_serializer.ToStringRepresentation(item.Data));
        }
    }
}
