/*
 * Declares a check on whether a URI is allowed, plus reading and saving the user's authentication
 * for a URI.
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
}
