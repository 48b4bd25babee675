/*
 * Data-contract event data naming the user profile that is current after a switch, set once at
 * construction.
 */
using System;
using System.Runtime.Serialization;

namespace Tobii.QuavaRia.Common.Data
{
    [DataContract]
    public sealed class UserProfileSwitchedEventArgs : EventArgs
    {
        [DataMember]
        public string CurrentUserProfileName { get; private set; }

        public UserProfileSwitchedEventArgs(string currentUserProfileName)
        {
            CurrentUserProfileName = currentUserProfileName;
        }
    }
}
