/*
 * Defines the recorded event and two checks on it. Verify enforces the ID and level rules by
 * throwing ArgumentException at the first rule broken. ApproximateSize gives a rough byte estimate
 * from the ID, one timestamp and the text of the arguments.
 */
namespace Tobii.Statistics.Client.Common.Sessions
{
    using System;
    using System.Text.RegularExpressions;

    public class Entry
    {
        public DateTime   Time;

        public string     ID;

        public object[]   Arguments;

        public Level      Level;
    }

    public static class EntryExtensions
    {
        public static void Verify(this Entry entry)
        {
            // The checks run in order, so the first broken rule decides the message; for example
            // "UI.Click" fails the pattern, while "click" passes it but fails the dot check.
            if(String.IsNullOrEmpty(entry.ID))
            {
                throw new ArgumentException("Entry.ID must not be null");
            }

            // The pattern allows lower-case letters and '.'.
            if (!Regex.IsMatch(entry.ID, "^[a-z\\.]+$"))
            {
                throw new ArgumentException("Entry.ID must only be lower case chars and '.'");
            }

            if (!entry.ID.Contains("."))
            {
                throw new ArgumentException("Entry.ID must contain at least one separator dot ('.').");
            }

            if(entry.Level == Level.All || entry.Level == Level.None)
            {
                throw new ArgumentException("Illegal Level parameter. Must be set and not be ALL or NONE");
            }
        }

        /// <summary>
        /// NOT 100% accurate as this depends on what actual serialization format we're going to use.
        /// </summary>
        public static long ApproximateSize(this Entry entry)
        {
            // Counts the ID characters plus sizeof(long), which is 8, for the time. Example: ID
            // "ui.click" with arguments 42 and "ok" gives 8 + 8 + 2 + 2 = 20.
            long size = 0;
            size += entry.ID.Length;
            size += sizeof(long);

            if (entry.Arguments == null)
                return size;

            foreach(var a in entry.Arguments)
            {
                if(a != null)
                {
                    size += a.ToString().Length;
                }
            }

            return size;
        }
    }
}
