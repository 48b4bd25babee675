using System;

namespace Tobii.Statistics.Client.Common.Infrastructure
{
    /// <summary>
    /// Generate Machine GUID
    /// </summary>
    public interface IMachineInformation
    {
        /// <summary>
        ///     Generate Machine GUID.
        /// </summary>
        Guid MachineID { get; }
    }
}
