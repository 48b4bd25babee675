/*
 * Writes a session as unencrypted text. The header is seven lines: app, version, client GUID,
 * machine GUID, session GUID, start ticks and time-zone offset. It is followed by one
 * comma-separated line per entry. The static producers are shared with ConsoleStatistics.
 * Initialize must run before Write, because it sets the start time that every entry line is
 * measured from.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Common.Sessions;
using Tobii.Statistics.Client.Utils.IO.Session.File;

namespace Tobii.Statistics.Client.Utils.IO.Session.Text
{
    public class TextualSessionFileWriter : FileWriter, ISessionFileWriter
    {
        private readonly StreamWriter _writer;
        private readonly ValueConverter _valueConverter;
        private DateTime _start;

        public TextualSessionFileWriter(string fn) : base(fn)
        {
            _writer = new StreamWriter(Stream);
            _valueConverter = new ValueConverter();
        }

        public void Initialize(ISessionHeader header)
        {
            ProduceHeader(_writer, header);
            // Without Initialize, _start stays DateTime.MinValue, and the offsets become the full
            // tick distance from year 1.
            _start = header.StartTimeUTC;
        }

        public static void ProduceHeader(TextWriter writer, ISessionHeader header)
        {
            writer.WriteLine(header.App);
            writer.WriteLine(header.Version);
            writer.WriteLine(header.ClientGuid);
            writer.WriteLine(header.MachineGuid);
            writer.WriteLine(header.SessionGuid);
            writer.WriteLine(header.StartTimeUTC.Ticks);
            writer.WriteLine(header.TimeZoneOffset);
        }

        /// <summary>
        /// The ID and each converted value are URL-encoded, so commas inside them become %2C and
        /// the separators stay unambiguous. For ID "app start" with arguments [1, 2.5], the result
        /// is "app+start,1,2.5". Null arguments give just the encoded ID.
        /// </summary>
        public static string ProduceKeyValueString(ValueConverter converter, Entry entry)
        {
            var entrystring = new StringBuilder();
            entrystring.Append(WebUtility.UrlEncode(entry.ID));
            foreach (var value in entry.Arguments ?? new object[0])
            {
                entrystring.Append(",");
                entrystring.Append(converter.Convert(value));
            }
            return entrystring.ToString();
        }

        public static string ProduceEntryLine(ValueConverter converter, DateTime start, Entry entry)
        {
            var f = new StringBuilder();
            // The cast truncates toward zero. With a start of 10:00:00.000 and an entry at
            // 10:00:01.5007, the offset is 1500. Entries earlier than the start give negative
            // offsets.
            f.Append((long)((entry.Time - start).TotalMilliseconds));
            f.Append(",");
            f.Append(ProduceKeyValueString(converter, entry));
            return f.ToString();
        }

        public void Write(Entry entry)
        {
            var outStr = ProduceEntryLine(_valueConverter, _start, entry);
            _writer.WriteLine(outStr);
            if (Flush)
            {
                _writer.Flush();
            }
        }

        public bool Flush { get; set; }

        public override void Dispose()
        {
            // The StreamWriter flushes its buffer and closes the shared stream. base.Dispose then
            // disposes the FileStream again, which has no further effect.
            _writer.Dispose();
            base.Dispose();
        }
    }
}
