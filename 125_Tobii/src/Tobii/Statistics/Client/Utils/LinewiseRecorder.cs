/*
 * Appends timestamped key lines to a file and can report its size or delete it; write failures are
 * logged, never thrown.
 */
using System;
using System.IO;
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Utils.Journal;

namespace Tobii.Statistics.Client.Utils
{
    public class LinewiseRecorder
    {
        private readonly IFile _file;
        private readonly ILogger _logger;

        public LinewiseRecorder(IFile file, ILogger logger)
        {
            _file = file;
            _logger = logger;
        }

        public long Size { get { return _file.Length; } }

        public void Delete()
        {
            _file.Delete();
        }

        public void Record(string key, params object[] args)
        {
            try
            {
                UnsafeRecord(key, args);
            }
            catch (Exception e)
            {
                _logger.Warning("Unable to write journal: " + e.Message);
            }
        }

        private void UnsafeRecord(string key, params object[] args)
        {
            var now = DateTime.UtcNow;
            var entry = String.Empty;

            // A line is ticks and key followed by the arguments joined with commas; null or empty
            // args give only ticks and key.
            if(args != null && args.Length > 0)
            {
                // Arguments are written by their text with no quoting, so a comma inside one
                // becomes an extra field when read back.
                var dataWithArray = String.Join(",", args);
                entry = String.Format("{0},{1},{2}", now.Ticks, key, dataWithArray);
            }
            else
            {
                entry = String.Format("{0},{1}", now.Ticks, key);
            }

            // Opening in append mode per record and disposing both streams flushes each line and
            // leaves the file closed between records.
            using (var stream = _file.Open(OpenMode.Append))
            using (var sw = new StreamWriter(stream))
            {
                sw.WriteLine(entry);
            }
        }
    }
}
