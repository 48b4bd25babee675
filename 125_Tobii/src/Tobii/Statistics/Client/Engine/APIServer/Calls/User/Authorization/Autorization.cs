/*
 * Authenticated calls on the API server's user authorization paths. UserAuthorizationAdd sends the
 * user's ID, name and mail together with a Permissions string, while UserAuthorizationRemove needs
 * only the UserID.
 */
using System;
using Tobii;
using Tobii.Statistics.Client.Utils.Network;


namespace Tobii.Statistics.Client.Engine.APIServer.Calls.User.Authorization
{
    public class UserAuthorizationAdd : AuthenticatedOutgoing
    {
        public UserAuthorizationAdd(System.Guid iam) : base(iam, "/user/authorization/add") { }
            
        public string UserID { get; set; }
        public string Name { get; set; }
        public string Mail { get; set; }
        public string Permissions { get; set; }
    }

    public class UserAuthorizationRemove : AuthenticatedOutgoing
    {
        public UserAuthorizationRemove(System.Guid iam) : base(iam, "/user/authorization/remove") { }

        public string UserID { get; set; }
    }
}
