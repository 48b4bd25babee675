/*
 * Defines an incoming message for a List of AppEntry by passing 0xE8 and AppEntry.Unpacker to the
 * DataIncoming base.
 */
using System.Collections.Generic;
using Tobii.Statistics.Client.Utils.Extensions;
using Tobii.Statistics.Client.Utils.Logging;
using Tobii.Statistics.Client.Utils.Network;
using Tobii.Statistics.Client.Utils;
using MsgPack;

namespace Tobii.Statistics.Client.Engine.APIServer.Calls.App {
    public class AppListIncoming : DataIncoming<List<AppEntry>> {
        public AppListIncoming() : base(0xE8, AppEntry.Unpacker) { }
    }

}
