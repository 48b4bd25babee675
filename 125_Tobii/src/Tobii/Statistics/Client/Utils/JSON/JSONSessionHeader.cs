/*
 * Copies a session header into serializable form, turning the start time into epoch milliseconds
 * and each GUID into its hyphenated string.
 */
using System;
using Tobii.Statistics.Client.Common.Infrastructure;

namespace Tobii.Statistics.Client.Utils.JSON
{
    public class JSONSessionHeader
    {
        public string App { get; private set; }
        public long Version { get; private set; }
        public string UserID { get; private set; }
        public string MachineID { get; private set; }

        public long StartTimeUTC { get; private set; }
        public long TzOffset { get; private set; }
        public string SessionID { get; private set; }

        public JSONSessionHeader(ISessionHeader header)
        {
            App = header.App;
            Version = header.Version;
            TzOffset = header.TimeZoneOffset;
            
            // StartTimeUTC must hold a UTC value, since ToEpochMSTime ignores the kind.
            StartTimeUTC = header.StartTimeUTC.ToEpochMSTime();
            // The client GUID becomes UserID and the machine GUID becomes MachineID; ToString
            // keeps the hyphens, unlike Compact.
            UserID = header.ClientGuid.ToString();
            MachineID = header.MachineGuid.ToString();
            SessionID = header.SessionGuid.ToString();
        }
    }
}
