/*
 * Requests for /user/authorization/add and /user/authorization/remove. Both pass a Guid to
 * AuthenticatedOutgoing. Add sends the user ID, name, mail and permissions as strings, and remove
 * needs only the user ID.
 */
namespace Tobii.Statistics.Client.Engine.APIServer.Calls.User.Authorization
{
    using Tobii.Statistics.Client.Utils.Network;
    using Tobii.Statistics.Client.Utils;
    using System;

    public class UserAuthorizationAdd : AuthenticatedOutgoing
    {
        public UserAuthorizationAdd(Guid iam) : base(iam, "/user/authorization/add") { }

        public string UserID { get; set; }

        public string Name { get; set; }

        public string Mail { get; set; }

        public string Permissions { get; set; }
    }

    public class UserAuthorizationRemove : AuthenticatedOutgoing
    {
        public UserAuthorizationRemove(Guid iam) : base(iam, "/user/authorization/remove") { }

        public string UserID { get; set; }
    }
}
