/*
 * Shapes for the /db endpoints. DBErrors and DBPersist send nothing beyond their Guid and path,
 * and DBErrorsIncoming carries a list of ErrorEntry rows whose lower-case property names are kept
 * as written.
 */
namespace Tobii.Statistics.Client.Engine.APIServer.Calls.DB
{
    using Tobii.Statistics.Client.Utils.Network;
    using System;
    using System.Collections.Generic;
    using Tobii.Statistics.Client.Utils;

    public class ErrorEntry
    {
        public string starttime { get; set; }
        
        public string raw_line { get; set; }
        
        public string err_reason { get; set; }
    }

    public class DBErrorsIncoming : DataIncoming<List<ErrorEntry>>
    { }

    public class DBErrors : AuthenticatedOutgoing
    {
        public DBErrors(Guid iam) : base(iam, "/db/errors") { }
    }


    public class DBPersist : AuthenticatedOutgoing
    {
        public DBPersist(Guid iam) : base(iam, "/db/persist") { }
    }
}
