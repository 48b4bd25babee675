using Tobii.Experience.Streaming.Domain.Actions;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.Experience.Streaming.Actions.DimScreen
{
    /// <summary>
    /// Makes screen dimmers over the dimmable screens, timed by the timer factory's clock.
    /// </summary>
    public sealed class DefaultScreenDimmerFactory : IScreenDimmerFactory
    {
        private readonly ITimerFactory _timerFactory;
        private readonly IDimmableScreensManager _dimmableScreensManager;

        public DefaultScreenDimmerFactory(ITimerFactory timerFactory, IDimmableScreensManager dimmableScreensManager)
        {
            _timerFactory = timerFactory;
            _dimmableScreensManager = dimmableScreensManager;
        }

        public IScreenDimmer Create() => new ScreenDimmer(_timerFactory.TimeProvider, _dimmableScreensManager);
    }
}
