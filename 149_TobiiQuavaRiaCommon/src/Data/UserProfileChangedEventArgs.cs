/*
 * Data-contract event data reporting which user profile changed and how; the constructor takes the
 * change type before the profile name, opposite to the property order.
 */
using System;
using System.Runtime.Serialization;

namespace Tobii.QuavaRia.Common.Data
{
    [DataContract]
    public sealed class UserProfileChangedEventArgs : EventArgs
    {
        [DataMember]
        public string UserProfileName { get; private set; }

        [DataMember]
        public UserProfileChangeType ChangeType { get; private set; }

        public UserProfileChangedEventArgs(UserProfileChangeType changeType, string userProfileName)
        {
            ChangeType = changeType;
            UserProfileName = userProfileName;
        }
    }
}
