/*
 * Flattens one statistics entry into an epoch-millisecond time, its key and its arguments as
 * strings.
 */
using Tobii.Statistics.Client.Common.Sessions;

namespace Tobii.Statistics.Client.Utils.JSON
{
    public class JSONSessionEntry
    {
        public long Time { get; private set; }
        public string Key { get; private set; }
        public string[] Args { get; private set; } 

        public JSONSessionEntry(Common.Sessions.Entry entry)
        {
            Time = entry.Time.ToEpochMSTime();
            Key = entry.ID;

            // Args stays null here, so the serializer in JSONSession leaves it out.
            if (entry.Arguments == null) return;

            Args = new string[entry.Arguments.Length];

            for(var k=0; k < entry.Arguments.Length; k++)
            {
                Args[k] = ConvertObjectToString(entry.Arguments[k]);
            }
        }

        private string ConvertObjectToString(object obj)
        {
            // Null arguments become empty strings, so arguments {5, null, "a"} give ["5", "",
            // "a"].
            if (obj == null) return string.Empty;
            return obj.ToString();
        }
    }
}
