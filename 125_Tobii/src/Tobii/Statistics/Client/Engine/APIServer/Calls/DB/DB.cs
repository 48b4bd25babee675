/*
 * Request and reply types for the API server's database calls. DBErrors and DBPersist carry
 * nothing beyond the caller Guid and path; a DBErrors reply is read as a list of ErrorEntry rows.
 */
using System;
using System.Collections.Generic;
using Tobii;
using Tobii.Statistics.Client.Utils.Network;


namespace Tobii.Statistics.Client.Engine.APIServer.Calls.DB
{
    public class ErrorEntry
    {
        public string starttime { get; set; }
        public string raw_line { get; set; }
        public string err_reason { get; set; }
    }

    public class DBErrorsIncoming : DataIncoming<List<ErrorEntry>> { }

    public class DBErrors : AuthenticatedOutgoing
    {
        public DBErrors(System.Guid iam) : base(iam, "/db/errors") { }
    }

    public class DBPersist : AuthenticatedOutgoing
    {
        public DBPersist(System.Guid iam) : base(iam, "/db/persist") { }
    }
}
