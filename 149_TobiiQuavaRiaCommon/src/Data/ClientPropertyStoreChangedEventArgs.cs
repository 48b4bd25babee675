/*
 * Event data naming the user profile and client whose property store entry changed; both values
 * are fixed at construction.
 */
using System;

namespace Tobii.QuavaRia.Common.Data
{
    public class ClientPropertyStoreChangedEventArgs : EventArgs
    {
        public ClientPropertyStoreChangedEventArgs(string userProfileName, string clientName)
        {
            UserProfileName = userProfileName;
            ClientName = clientName;
        }

        public string ClientName { get; private set; }

        public string UserProfileName { get; private set; }
    }
}
