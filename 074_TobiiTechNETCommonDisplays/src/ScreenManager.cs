using System;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.Tech.NETCommon.Displays
{
    /// <summary>
    /// Keeps the current screen configuration of the system and raises DisplaySettingsChanged for
    /// every newer one.
    /// </summary>
    public class ScreenManager : ScreenManagerBase<ScreenAndDisplayConfigurationEventArgs>, IScreenManager
    {
        public ScreenManager()
        {
            Initialize();
        }

        public ScreenManager(IScreenEnumerator screenEnumerator, ITimerFactory timerFactory)
            : base(screenEnumerator, timerFactory)
        {
            Initialize();
        }

        public event EventHandler<ScreenAndDisplayConfigurationEventArgs> DisplaySettingsChanged;

        protected override ScreenAndDisplayConfigurationEventArgs CreateEvent(IScreenAndDisplayConfiguration previous,
            IScreenAndDisplayConfiguration current)
        {
            return new ScreenAndDisplayConfigurationEventArgs(previous, current);
        }

        protected override void FireEvent(ScreenAndDisplayConfigurationEventArgs eventArgs)
        {
            DisplaySettingsChanged?.Invoke(this, eventArgs);
        }
    }
}
