/*
 * Helpers that read or write a whole IFile through one stream opened per call, disposing the
 * reader or writer and the stream before returning.
 */
using System;
using System.IO;

namespace Tobii.Statistics.Client.Common.Infrastructure
{
    public static class IFileExtensions
    {
        public static void WriteString(this IFile file, string content)
        {
            // Overwrite mode replaces any earlier content, and disposing the writer flushes the
            // text before the stream closes.
            using (var stream = file.Open(OpenMode.Overwrite))
            {
                using (var writer = new StreamWriter(stream))
                {
                    writer.Write(content);
                }
            }
        }

        public static byte[] ReadBytes(this IFile file)
        {
            using (var stream = file.Open(OpenMode.Read))
            {
                // Copies the file in 16 KB chunks until Read returns 0, so a file of any length
                // comes back whole.
                var buffer = new byte[1024 * 16];
                using (var destination = new MemoryStream())
                {
                    int count;
                    while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        destination.Write(buffer, 0, count);
                    }
                    return destination.ToArray();
                }
            }
        }

        public static String ReadLine(this IFile file)
        {
            using (var stream = file.Open(OpenMode.Read))
            {
                using (var reader = new StreamReader(stream))
                {
                    // Returns only the first line, and StreamReader.ReadLine gives null for an
                    // empty file.
                    return reader.ReadLine();
                }
            }
        }

        public static string[] ReadLines(this IFile file)
        {
            using (var stream = file.Open(OpenMode.Read))
            {
                using (var reader = new StreamReader(stream))
                {
                    // "\r\n" is listed before "\n" so a CRLF is consumed whole rather than leaving
                    // a trailing "\r". With None, a trailing newline yields a final empty entry,
                    // so "a\nb\n" gives {"a","b",""}.
                    return reader.ReadToEnd().Split(new[] {"\r\n", "\n"}, StringSplitOptions.None);
                }
            }
        }
    }
}
