using System;
using System.IO;

namespace Tobii.Statistics.Client.Common.Infrastructure
{
    public static class IFileExtensions
    {
        /// <summary>
        /// Write the string to the file as UTF8.
        /// 
        /// This empties the file if it already exists.
        /// </summary>
        /// <param name="file">file reference</param>
        /// <param name="content">string to write</param>
        public static void WriteString(this IFile file, string content)
        {
            // StreamWriter defaults to UTF-8 without a BOM.
            using (Stream stream = file.Open(OpenMode.Overwrite))
            using (StreamWriter writer = new StreamWriter(stream))
                writer.Write(content);
        }

        /// <summary>
        /// Read the entire file and return all bytes.
        /// </summary>
        /// <param name="file">file source</param>
        /// <returns>all bytes in the file.</returns>
        public static byte[] ReadBytes(this IFile file)
        {
            using (Stream stream = file.Open(OpenMode.Read))
            {
                var buffer1 = new byte[16 * 1024];
                using (var ms = new MemoryStream())
                {
                    // Reads in 16 KB chunks until Read returns 0. An empty file gives an empty
                    // array.
                    int read = 1;
                    while ((read = stream.Read(buffer1, 0, buffer1.Length)) > 0)
                    {
                        ms.Write(buffer1, 0, read);
                    }
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Read one line from this file.
        /// </summary>
        /// <param name="file">file to read</param>
        /// <returns>string on the first line</returns>
        public static string ReadLine(this IFile file)
        {
            // Returns null for an empty file.
            using (Stream stream = file.Open(OpenMode.Read))
            using (StreamReader reader = new StreamReader(stream))
                return reader.ReadLine();

        }

        /// <summary>
        /// Read all lines in a file that could be terminated by either
        /// \n or \r\n and put each line in an array.
        /// </summary>
        /// <param name="file">input file</param>
        /// <returns>array of lines.</returns>
        public static string[] ReadLines(this IFile file)
        {
            using (Stream stream = file.Open(OpenMode.Read))
            using (StreamReader reader = new StreamReader(stream))
                return reader.ReadToEnd().Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

        }
    }
}
