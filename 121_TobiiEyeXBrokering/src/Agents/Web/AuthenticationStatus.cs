/*
 * Lists four authentication states: disallowed, authenticated, can be authenticated, or cannot.
 */
namespace Tobii.EyeX.Brokering.Agents.Web
{
    public enum AuthenticationStatus
    {
        IsDisallowed,
        IsAuthenticated,
        CanBeAuthenticated,
        CannotBeAuthenticated
    }
}
