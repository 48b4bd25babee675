/*
 * Reads the journal file written by JournalRecorder back into entries, one per line of
 * comma-separated fields: ticks, key, session, then app and version for session.start lines.
 */
using System;
using System.Collections.Generic;
using Tobii.Statistics.Client.Common.Infrastructure;

namespace Tobii.Statistics.Client.Utils.Journal
{
    public class JournalReader
    {
        private readonly ILogger _logger;
        private readonly IFile _file;

        public JournalReader(IFolderStorage storage, ILogger logger)
        {
            _logger = logger;
            _file = storage.File(JournalRecorder.JournalFile);
        }

        public JournalEntry[] ReadAll()
        {
            var journalEntries = new List<JournalEntry>();
            foreach (var line in _file.ReadLines())
            {
                var tokens = line.Split(',');

                // Empty and one-character lines are skipped without a warning.
                if (line.Length > 1)
                {
                    try
                    {
                        // The first field holds DateTime ticks as LinewiseRecorder writes them, so
                        // the result has unspecified kind but a UTC value.
                        var t = new DateTime(long.Parse(tokens[0]));

                        var key = tokens[1];
                        var session = tokens[2];

                        var app = string.Empty;
                        var version = string.Empty;

                        if (key == "session.start")
                        {
                            app = tokens[3];
                            version = tokens[4];
                        }

                        journalEntries.Add(new JournalEntry { Date = t, Key = key, Session = session, App = app, Version = version });
                    }
                    catch (Exception e)
                    {
                        // A line with too few fields or a bad number is logged with its text and
                        // skipped, so one damaged line does not stop the rest.
                        _logger.Warning(e.Message);
                        _logger.Warning(line);
                    }
                }
            }

            return journalEntries.ToArray();
        }
    }
}
