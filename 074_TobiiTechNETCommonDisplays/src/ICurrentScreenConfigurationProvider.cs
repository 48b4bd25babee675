using System;

namespace Tobii.Tech.NETCommon.Displays
{
    /// <summary>
    /// A <see cref="ICurrentScreenConfigurationProvider"/> manages a list of <see cref="ScreenInformation"/> for
    /// the system. The list gets updated when the system updates its display configuration.
    /// </summary>
    public interface ICurrentScreenConfigurationProvider : IDisposable
    {
        /// <summary>
        /// Returns the current known <see cref="IScreenAndDisplayConfiguration"/>. 
        /// The property can be surface almost anywhere, no user interface thread requirement is needed.
        /// </summary>
        IScreenAndDisplayConfiguration Current { get;  }
    }
}
