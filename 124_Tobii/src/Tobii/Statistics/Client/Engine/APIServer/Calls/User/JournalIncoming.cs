/*
 * Maps incoming data to a List of JournalEntry by giving DataIncoming the value 0x26.
 */
using System.Collections.Generic;
using Tobii.Statistics.Client.Engine.ClientEngineAPI.Common.User;
using Tobii.Statistics.Client.Utils;
using Tobii.Statistics.Client.Utils.Network;
using Tobii.Statistics.Client.Utils.Extensions;
using MsgPack;

namespace Tobii.Statistics.Client.Engine.APIServer.Calls.User {
    public class JournalIncoming : DataIncoming<List<JournalEntry>> {
        /// <summary>
        /// Each element of the list is read by JournalEntry.Unpacker, which is handed to the base.
        /// </summary>
        public JournalIncoming() : base(0x26, JournalEntry.Unpacker) { }
    }

}
