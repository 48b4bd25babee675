/*
 * One parsed journal line; App and Version are filled only for session.start lines and are empty
 * otherwise.
 */
using System;

namespace Tobii.Statistics.Client.Utils.Journal
{
    public class JournalEntry
    {
        public DateTime Date;
        public string Key;
        public string Session;
        public string App;
        public string Version;
    }
}
