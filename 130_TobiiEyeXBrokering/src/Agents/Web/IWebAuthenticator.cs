/*
 * Declares how a web URI is checked for permission and how a user's authentication for it is
 * looked up and stored, plus the status values.
 */
using System;

namespace Tobii.EyeX.Brokering.Agents.Web
{
    public interface IWebAuthenticator
    {
        bool UriAllowed(Uri uri);
        Authentication UserAuthentication(Uri uri);
        void PersistUserAutentication(Uri uri, Authentication authentication);
    }

    public enum AuthenticationStatus
    {
        IsDisallowed,
        IsAuthenticated,
        CanBeAuthenticated,
        CannotBeAuthenticated
    }
}
