using System;

namespace Tobii.Statistics.Client.Common.Infrastructure
{
    /// <summary>
    /// Name of user, or something. Used for GUID generation.
    /// </summary>
    public interface IUserInformation
    {
        /// <summary>
        /// Name of user, or something. Used for GUID generation.
        /// </summary>
        Guid UserID { get; }
    }
}
