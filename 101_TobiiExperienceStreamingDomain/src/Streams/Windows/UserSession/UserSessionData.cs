/*
 * Message carrying a user session status, which is null when unset.
 */
namespace Tobii.Experience.Streaming.Domain.Streams.Windows.UserSession
{
    public sealed class UserSessionData
    {
        public UsersSessionStatus? Status { get; set; }
    }
}
