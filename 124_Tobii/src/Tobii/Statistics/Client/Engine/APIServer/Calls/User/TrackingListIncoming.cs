/*
 * Declares the incoming TrackingListEntry list message, built on DataIncoming with 0x49 and
 * TrackingListEntry.Unpacker and no other members.
 */
using System.Collections.Generic;
using Tobii.Statistics.Client.Utils;
using Tobii.Statistics.Client.Utils.Network;
using Tobii.Statistics.Client.Utils.Extensions;
using MsgPack;

namespace Tobii.Statistics.Client.Engine.APIServer.Calls.User {
    public class TrackingListIncoming : DataIncoming<List<TrackingListEntry>> {
        public TrackingListIncoming() : base(0x49, TrackingListEntry.Unpacker) { }
    }

}
