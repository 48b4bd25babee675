using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Globalization;


namespace Tobii.EyeX.Diagnostics.Logging
{
    /// <summary>
    /// A data collector for collecting recent events from the Windows Application Event Log and recording them.
    /// </summary>
    public class WindowsEventLogCollector : IDataCollector
    {
        private const string WindowsLogFileName = "WindowsLog.txt";
        private const string Log = "application";
        private const string LocalMachine = ".";
        /// <summary>
        /// This is compared with TimeSpan.Days, which counts whole days. An entry 2 days and 23
        /// hours old has Days equal to 2 and is still included.
        /// </summary>
        private const int HarvestDays = 2;

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowsEventLogCollector"/> class.
        /// </summary>
        /// <param name="category">Category for new data collector</param>
        public WindowsEventLogCollector(string category)
        {
            Category = category;
        }

        public string Category { get; private set; }
                
        /// <summary>
        /// Saves the recently modified entries of the Windows Application Log into the WindowsLog.txt file.
        /// </summary>
        /// <param name="outputFolder"></param>
        public void Harvest(string outputFolder)
        {
            Harvest(outputFolder, null);
        }

        /// <summary>
        /// Saves the recently modified entries of the Windows Application Log into the WindowsLog.txt file.
        /// </summary>
        /// <param name="outputFolder"></param>
        /// <param name="logger"></param>
        public void Harvest(string outputFolder, DataCollectorReporter logger)
        {
            using (var eventLog = new EventLog(Log, LocalMachine))
            {
                var entries = eventLog.Entries;
                var sb = new StringBuilder();
                var now = DateTime.Now;

                // Entries are walked from the last index backwards. Collection stops at the first
                // entry outside the window, which relies on entries being in write-time order.
                int index = entries.Count - 1;

                while (index >= 0 && now.Subtract(entries[index].TimeWritten).Days <= HarvestDays)
                {
                    sb.AppendLine(LogEntryToString(entries[index]));
                    index--;
                }

                // Any existing WindowsLog.txt is overwritten. If no entries fall within the window, an
                // empty file is written.
                File.WriteAllText(Path.Combine(outputFolder, String.Format(CultureInfo.InvariantCulture, WindowsLogFileName)), sb.ToString());
            }
        }

        /// <summary>
        /// Converts instances of <see cref="EventLogEntry"/> to a string representation
        /// </summary>
        /// <param name="entry"></param>
        /// <returns></returns>
        private static string LogEntryToString(EventLogEntry entry)
        {
            // InstanceId is written under the EventID label.
            return String.Format(CultureInfo.InvariantCulture, "[Index]:{0}\t\t[EventID]:{1}\t\t[TimeWritten]:{2}\t\t[MachineName]:{3}\t\t[Source]:{4}\t\t[UserName]:{5}\t\t[Message]:{6}",
                entry.Index, entry.InstanceId, entry.TimeWritten, entry.MachineName, entry.Source, entry.UserName, entry.Message);
        }
    }
}
