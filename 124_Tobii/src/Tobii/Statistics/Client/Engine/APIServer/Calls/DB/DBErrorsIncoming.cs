/*
 * Handles an incoming list of ErrorEntry items through DataIncoming with no added logic.
 */
using System.Collections.Generic;
using Tobii.Statistics.Client.Engine.ClientEngineAPI.Common;
using Tobii.Statistics.Client.Utils;
using Tobii.Statistics.Client.Utils.Logging;
using Tobii.Statistics.Client.Utils.Extensions;
using Tobii.Statistics.Client.Utils.Network;
using MsgPack;

namespace Tobii.Statistics.Client.Engine.APIServer.Calls.DB {
    public class DBErrorsIncoming : DataIncoming<List<ErrorEntry>> {
        /// <summary>
        /// 0x85 and ErrorEntry.Unpacker are the only values this type supplies, so all reading
        /// behaviour comes from the base.
        /// </summary>
        public DBErrorsIncoming() : base(0x85, ErrorEntry.Unpacker) { }
    }

}
