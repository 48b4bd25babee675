using System.Collections.Generic;

namespace Briteza.Access.Metrics.Models
{
    public interface IAnalyticsUser
    {
        /// <summary>
        /// The ID for the user. This value cannot be null.
        /// </summary>
        /// <returns>The current user ID if this is not an anonymous user, an anonymous ID otherwise.</returns>
        string Id { get; set; }

        /// <summary>
        /// Indicates whether this is a User associated with a User account (a.k.a logged in) or a user account that belongs to an unknown user (a.k.a anonymous).
        /// </summary>
        /// <returns>True if this User is an anonymous user, false otherwise.</returns>
        bool IsAnonymousUser { get; }

        /// <summary>
        /// A collection of properties that identifies this user.
        /// </summary>
        IDictionary<string, object> Properties { get; }
    }
}
