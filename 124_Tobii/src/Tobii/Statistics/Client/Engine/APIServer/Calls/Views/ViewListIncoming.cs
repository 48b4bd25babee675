/*
 * Defines an incoming message holding a List of ViewListEntry and adds nothing beyond its base
 * constructor call.
 */
using System.Collections.Generic;
using Tobii.Statistics.Client.Engine.ClientEngineAPI.Common;
using Tobii.Statistics.Client.Utils;
using Tobii.Statistics.Client.Utils.Extensions;
using Tobii.Statistics.Client.Utils.Logging;
using Tobii.Statistics.Client.Utils.Network;
using MsgPack;

namespace Tobii.Statistics.Client.Engine.APIServer.Calls.Views {
    public class ViewListIncoming : DataIncoming<List<ViewListEntry>> {
        /// <summary>
        /// Passes 0x66 and ViewListEntry.Unpacker to DataIncoming, which handles the list from
        /// there.
        /// </summary>
        public ViewListIncoming() : base(0x66, ViewListEntry.Unpacker) { }
    }

}
