/*
 * Implements the statistics sink by printing each recorded entry to standard output in the same
 * ID-and-arguments form the text session writer uses. Entries carry no time offset. Dispose holds
 * nothing to release.
 */
using System;
using Tobii.Statistics.Client.Common;
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Common.Sessions;
using Tobii.Statistics.Client.Utils.IO.Session.Text;
using Tobii.Statistics.Client.Utils.Timer;

namespace Tobii.Statistics.Client.Utils
{
    public class ConsoleStatistics : IStatistics
    {
        private readonly ValueConverter _valueConverter;
        private readonly ITimer _timer;

        public ConsoleStatistics(Level recordingLevel)
        {
            RecordingLevel = recordingLevel;
            _valueConverter = new ValueConverter();
            _timer = new GenericTimer();
            // The return value is discarded.
            _timer.UTCTimeNow();
        }

        public void Dispose()
        {
        }

        public void Record(Entry entry)
        {
            // ProduceKeyValueString is used rather than ProduceEntryLine because no session start
            // time exists here. Only the URL-encoded ID and the converted arguments are printed.
            Console.Out.WriteLine(TextualSessionFileWriter.ProduceKeyValueString(_valueConverter, entry));
        }

        public Level RecordingLevel { get; }
        public ITimer Timer => _timer;
    }
}
