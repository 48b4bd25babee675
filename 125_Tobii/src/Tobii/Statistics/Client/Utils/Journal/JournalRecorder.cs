/*
 * Appends journal lines to the file named by JournalFile, putting the session GUID first among the
 * arguments so each line reads ticks, key, session, arguments, as JournalReader expects.
 */
using System;
using System.Linq;
using Tobii.Statistics.Client.Common.Infrastructure;

namespace Tobii.Statistics.Client.Utils.Journal
{
    public class JournalRecorder : LinewiseRecorder, IJournalRecorder
    {
        public const string JournalFile = "journal";

        public JournalRecorder(IFolderStorage storage, ILogger logger)
            : base(storage.File(JournalFile), logger)
        {
        }

        public void Record(string key, Guid session, params object[] args)
        {
            var x = new[] { session.ToString() };

            Record(key, x.Concat(args).ToArray());
        }
    }
}
