using System;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Tech.NETCommon.Displays
{
    /// <summary>
    /// Snapshot source for ScreenManagerBase. The manager passes a cancel callback that turns true
    /// once a newer request exists, and uses the failed flag to schedule retries instead of relying
    /// on exceptions.
    /// </summary>
    public interface IScreenEnumerator
    {
        /// <summary>
        /// The display settings has changed from the last known configuration and an explicit call to
        /// <see cref="CreateScreenConfigurationSnapshot"/> is required for getting the latest report.
        ///
        /// No out-of-band changes are reported at once, also the report might be outdated.
        /// If new changes appear they will be picked up in the next created
        /// snapshot by calling <see cref="CreateScreenConfigurationSnapshot"/> again.
        ///
        /// Use <see cref="ScreenManagerBase{TEventArgs}.Current"/> for a more tweaked approach.
        /// </summary>
        event EventHandler DisplaySettingsChanged;
        
        /// <summary>
        /// Returns the state of the wanted screens, returns null if no screen is enabled 
        /// </summary>
        /// <param name="cancel">Returns true when the enumeration should be abandoned</param>
        /// <param name="failed">True if the last enumeration attempt failed</param>
        IScreenAndDisplayConfiguration CreateScreenConfigurationSnapshot(Func<bool> cancel, out bool failed);
    }
}
