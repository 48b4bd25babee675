/*
 * Reads and writes ints, floats and length-prefixed arrays of them on a stream, in the byte order
 * BitConverter uses on the running machine. Array readers check the prefixed count before
 * allocating.
 */
using System;
using System.IO;

namespace Tobii.AvatarCommunication.Utilities
{
    public static class SerializationUtils
    {
        public static void CopyArray<T>(T[] source, T[] destination)
        {
            // The destination keeps its length. A 5-element source fills 3 slots of a 3-element
            // array, and a 2-element source leaves the third slot 0.
            Array.Clear(destination, 0, destination.Length);
            Array.Copy(source, destination, Math.Min(source.Length, destination.Length));
        }
        public static void Write(this Stream stream, float[] array)
        {
            // The int length prefix is what ReadArrayOfFloat and ReadArrayOfInt32 expect first.
            stream.Write(array.Length);
            foreach (var item in array)
            {
                stream.Write(item);
            }
        }

        public static void Write(this Stream stream, int[] array)
        {
            stream.Write(array.Length);
            foreach (var item in array)
            {
                stream.Write(item);
            }
        }

        public static void Write(this Stream stream, int value)
        {
            stream.Write(BitConverter.GetBytes(value), 0, sizeof(int));
        }

        public static void Write(this Stream stream, float value)
        {
            stream.Write(BitConverter.GetBytes(value), 0, sizeof(float));
        }

        private static void CheckCount(Stream stream, int count, int itemSize)
        {
            // Counts must be non-negative. On a seekable stream they must also fit the remaining
            // bytes: 10 bytes left with 4-byte floats allows at most 2.
            if (count < 0 || (stream.CanSeek && count > (stream.Length - stream.Position) / itemSize))
                throw new FormatException(string.Format("Invalid array length {0}.", count));
        }

        public static float[] ReadArrayOfFloat(this Stream stream)
        {
            var count = ReadInt32(stream);
            CheckCount(stream, count, sizeof(float));
            var result = new float[count];
            for (var j = 0; j < count; j++)
            {
                result[j] = ReadFloat(stream);
            }
            return result;
        }

        public static int[] ReadArrayOfInt32(this Stream stream)
        {
            var count = ReadInt32(stream);
            CheckCount(stream, count, sizeof(int));
            var result = new int[count];
            for (var j = 0; j < count; j++)
            {
                result[j] = ReadInt32(stream);
            }
            return result;
        }

        /// <summary>
        /// Reads until all size bytes have arrived; the end of the stream before that throws
        /// EndOfStreamException.
        /// </summary>
        private static byte[] ReadBytes(Stream stream, int size)
        {
            var buffer = new byte[size];
            var read = 0;
            while (read < size)
            {
                var n = stream.Read(buffer, read, size - read);
                if (n <= 0)
                    throw new EndOfStreamException();
                read += n;
            }
            return buffer;
        }

        public static float ReadFloat(this Stream stream)
        {
            return BitConverter.ToSingle(ReadBytes(stream, sizeof(float)), 0);
        }

        public static int ReadInt32(this Stream stream)
        {
            return BitConverter.ToInt32(ReadBytes(stream, sizeof(int)), 0);
        }
    }
}
