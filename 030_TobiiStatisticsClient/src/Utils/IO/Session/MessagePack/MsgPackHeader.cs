/*
 * The header record of a MessagePack session file. The serializer uses the public fields and the
 * parameterless constructor. The other constructor copies an ISessionHeader into the record, and
 * SessionInformation converts it back. GUIDs are stored as strings, and the start time is stored
 * as raw ticks.
 */
using System;
using MsgPack.Serialization;
using Tobii.Statistics.Client.Common.Infrastructure;

namespace Tobii.Statistics.Client.Utils.IO.Session.MessagePack
{
    public class MsgPackHeader
    {
        [MessagePackMember(0)]
        public string App;

        [MessagePackMember(1)]
        public string Client;

        [MessagePackMember(2)]
        public string Machine;

        [MessagePackMember(3)]
        public string Session;

        [MessagePackMember(4)]
        public long StartTicks;

        [MessagePackMember(5)]
        public int TimeZoneOffset;

        [MessagePackMember(6)]
        public long Version;

        [MessagePackMember(7)]
        public int SessionCount;

        public MsgPackHeader()
        {
        }

        public MsgPackHeader(ISessionHeader header)
        {
            App = header.App;
            Version = header.Version;
            Client = header.ClientGuid.ToString();
            Machine = header.MachineGuid.ToString();
            Session = header.SessionGuid.ToString();
            StartTicks = header.StartTimeUTC.Ticks;
            TimeZoneOffset = header.TimeZoneOffset;
            // SessionCount is in this record, but the text writer's header does not include it.
            SessionCount = header.SessionCount;
        }

        /// <summary>
        /// Guid.Parse throws on a malformed or null string. Because MsgPackFileReader calls this in
        /// its constructor, such a header makes the whole file unreadable. The rebuilt StartTimeUTC
        /// has DateTimeKind.Unspecified.
        /// </summary>
        public ISessionHeader SessionInformation()
        {
            return new SessionHeader
            {
                App = App,
                Version = Version,
                ClientGuid = Guid.Parse(Client),
                MachineGuid = Guid.Parse(Machine),
                SessionGuid = Guid.Parse(Session),
                StartTimeUTC = new DateTime(StartTicks),
                TimeZoneOffset = TimeZoneOffset,
                SessionCount = SessionCount
            };
        }
    }
}
