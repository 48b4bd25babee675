using System;

namespace Tobii.Tech.NETCommon.Displays
{
    /// <summary>
    /// A <see cref="IScreenManager"/> manages a list of <see cref="ScreenInformation"/> for
    /// the system. The list gets updated when the system updates its display configuration.
    /// </summary>
    public interface IScreenManager : ICurrentScreenConfigurationProvider
    {
        /// <summary>
        /// Attach to this event to get notified every time the display settings has changed.
        /// This does not mean that the settings has settled and the display change events should be attached to
        /// as soon as possible. Every time a new event is fired indicates that something else has changed.
        /// </summary>
        event EventHandler<ScreenAndDisplayConfigurationEventArgs> DisplaySettingsChanged;
    }

}
