/*
 * Maps a session Entry to and from a MessagePack record of arguments, ID and time ticks. The
 * member indices fix the serialized field order.
 */
using System;
using MsgPack.Serialization;
using Tobii.Statistics.Client.Common.Sessions;

namespace Tobii.Statistics.Client.Utils.IO.Session.MessagePack
{
    public class MsgPackEntry
    {
        [MessagePackMember(0)]
        public object[] Arguments;

        [MessagePackMember(1)]
        public string ID;

        [MessagePackMember(2)]
        public long Ticks;

        public static MsgPackEntry Create(Entry entry)
        {
            return new MsgPackEntry
            {
                Ticks = entry.Time.Ticks,
                ID = entry.ID,
                Arguments = entry.Arguments
            };
        }

        /// <summary>
        /// The level is not stored, so every read entry gets Level.All. new DateTime(ticks) yields
        /// DateTimeKind.Unspecified, whatever the kind of the time that was written.
        /// </summary>
        public Entry Entry()
        {
            return new Entry
            {
                Arguments = Arguments,
                ID = ID,
                Level = Level.All,
                Time = new DateTime(Ticks)
            };
        }
    }
}
