using System;
using System.Text.RegularExpressions;


namespace Tobii.Statistics.Client.Common.Sessions
{
    /// <summary>
    /// Session entry POCO
    /// </summary>
    public class Entry
    {
        /// <summary>
        /// Timestamp for this entry, always UTC.
        /// </summary>
        public DateTime Time;

        /// <summary>
        /// Entry ID. Must be only lower case characters and the separator '.'
        /// </summary>
        public string ID;
        
        /// <summary>
        /// Entry arguments. Stringified.
        /// </summary>
        public Object[] Arguments;

        /// <summary>
        /// Level of verbosity for this entry.
        /// 
        /// If we have UsageStatistics instance with level Production and want to
        /// add this entry but the entry also is marked Production, then the entry is
        /// added. If it's marked Development then it's discarded.
        /// </summary>
        public Level Level;
    }

    public static class EntryExtensions
    {
        /// <summary>
        /// Verifies that this entry contains valid data.
        /// </summary>
        /// <param name="entry">entry to check</param>
        public static void Verify(this Entry entry)
        {

            // An empty ID is rejected as well as null.
            if (string.IsNullOrEmpty(entry.ID))
                throw new ArgumentException("Entry.ID must not be null");
            // In this verbatim string "\." is a literal dot inside the class. Example: "app.start"
            // passes, "App.start" and "app1.x" fail.
            if (!Regex.IsMatch(entry.ID, @"^[a-z\.]+$"))
                throw new ArgumentException("Entry.ID must only be lower case chars and '.'");
            // Example: "start" fails here even though it passed the character check.
            if (!entry.ID.Contains(@"."))
                throw new ArgumentException("Entry.ID must contain at least one separator dot ('.').");
            // All and None may only be used as recording levels, never as an entry's own level.
            if (entry.Level == Level.All || entry.Level == Level.None)
                throw new ArgumentException("Illegal Level parameter. Must be set and not be ALL or NONE");
        }

        /// <summary>
        /// Estimate size (in bytes) for this entry if we were to convert this to string
        /// </summary>
        /// <param name="entry">this</param>
        public static long ApproximateSize(this Entry entry)
        {
            // Counts characters, not encoded bytes. Example: ID "app.start" with arguments 42 and
            // "ok" gives 9 + 8 + 2 + 2 = 21.
            long sizeEst = 0;

            sizeEst += entry.ID.Length;
            sizeEst += 8; // size of a DateTime entry
            if (entry.Arguments == null)
                return sizeEst;
            foreach (var o in entry.Arguments)
            {
                if (o == null)
                    continue;
                sizeEst += o.ToString().Length;
            }
            return sizeEst;
        }
    }
}
