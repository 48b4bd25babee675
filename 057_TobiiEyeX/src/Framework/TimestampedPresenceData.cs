using Tobii.Tech.NETCommon.Timing;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// Timestamped wrapper for UserPresence, with no members of its own.
    /// </summary>
    public class TimestampedPresenceData : TimestampedData<UserPresence>
    {
        /// <summary>
        /// Creates an empty timestamped presence data object.
        /// </summary>
        public TimestampedPresenceData()
        {
        }
    }
}
