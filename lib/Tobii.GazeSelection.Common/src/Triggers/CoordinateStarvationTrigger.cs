namespace Tobii.GazeSelection.Common.Triggers
{
    using System;
    using System.Windows.Threading;
    using EyeTracking;
    using LowLevelHooks;
    using Tobii.GazeSelection.StateMachine;
    using ZalreRia.SharedComponents.Utilities;

    /// <summary>
    /// The triggers the kernel offers by kind.
    /// </summary>
    public enum TriggerType
    {
        CoordinateStarvation,
        ApplicationShutdown
    }

    /// <summary>
    /// Raises Refresh at a steady pace, for rules that look at the time.
    /// </summary>
    public interface IRefreshPump
    {
        event EventHandler Refresh;
    }

    /// <summary>
    /// A refresh pump on the calling thread's dispatcher; it runs from construction.
    /// </summary>
    public class DispatcherTimerRefreshPump : IRefreshPump
    {
        private readonly DispatcherTimer _timer;

        public DispatcherTimerRefreshPump(TimeSpan interval)
        {
            _timer = new DispatcherTimer(interval, DispatcherPriority.Normal, (sender, args) => Refresh?.Invoke(this, EventArgs.Empty), Dispatcher.CurrentDispatcher);
        }

        public event EventHandler Refresh;
    }

    /// <summary>
    /// Fires once when no gaze coordinate (other than a no-gaze NaN) has arrived for the timeout: the user has looked away or
    /// left. Use of the physical mouse also counts as presence. It fires again only after
    /// coordinates have come back and stopped anew.
    /// </summary>
    public class CoordinateStarvationTrigger : DisposableBase, ITrigger
    {
        private readonly ICoordinateProvider _coordinateProvider;
        private readonly ILowLevelHooksWrapper _lowLevelHooksWrapper;
        private readonly TimeSpan _timeout;
        private readonly IDateTimeProvider _dateTimeProvider;
        private readonly IRefreshPump _refreshPump;
        private DateTime _lastActivity;
        private bool _isStarved;

        public CoordinateStarvationTrigger(ICoordinateProvider coordinateProvider, ILowLevelHooksWrapper lowLevelHooksWrapper, int timeoutInMilliseconds,
                                           IDateTimeProvider dateTimeProvider, IRefreshPump refreshPump)
        {
            _coordinateProvider = coordinateProvider;
            _lowLevelHooksWrapper = lowLevelHooksWrapper;
            _timeout = TimeSpan.FromMilliseconds(timeoutInMilliseconds);
            _dateTimeProvider = dateTimeProvider;
            _refreshPump = refreshPump;
            _lastActivity = dateTimeProvider.CurrentTime;

            _coordinateProvider.CoordinateChanged += OnCoordinateChanged;
            _lowLevelHooksWrapper.MouseMoved += OnActivity;
            _refreshPump.Refresh += OnRefresh;
        }

        public event EventHandler<TriggeredEventArgs> Triggered;

        protected override void Dispose(bool disposeManaged)
        {
            _coordinateProvider.CoordinateChanged -= OnCoordinateChanged;
            _lowLevelHooksWrapper.MouseMoved -= OnActivity;
            _refreshPump.Refresh -= OnRefresh;
        }

        private void OnCoordinateChanged(object sender, CoordinateChangedEventArgs e)
        {
            if (e.HasCoordinate)
            {
                OnActivity(sender, e);
            }
        }

        private void OnActivity(object sender, EventArgs e)
        {
            _lastActivity = _dateTimeProvider.CurrentTime;
            _isStarved = false;
        }

        private void OnRefresh(object sender, EventArgs e)
        {
            if (_isStarved || _dateTimeProvider.CurrentTime - _lastActivity < _timeout)
            {
                return;
            }

            _isStarved = true;
            Triggered?.Invoke(this, new TriggeredEventArgs(null));
        }
    }
}
