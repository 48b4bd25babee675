/*
 * Animates the notification icon by cycling through twelve cached spinner frames, one every 100
 * ms, driven by a timer from the injected factory. Start caches the frames, resets to the first
 * frame and creates the timer. Stop disposes the timer. Start, Stop and each tick all run under
 * one lock, so a tick never interleaves with a state change.
 */
using System;
using System.Threading;
using Tobii.EyeX.Interaction.Modules.NotificationArea.ExperienceNotifyIcon;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Modules.NotificationArea.IconImage
{
    public class SpinnerUpdater : ISpinnerUpdater
    {
        private readonly IExperienceNotifyIcon _experienceNotifyIcon;
        private readonly INotifyIconRepository _notifyIconRepository;
        private readonly ITimerFactory _timerFactory;

        /// <summary>
        /// Frame resources are named Spinner_1 through Spinner_12. Both LoadIcons and TimerOnTick
        /// build names from this count, so it must match the number of frames in the resources.
        /// </summary>
        private readonly int _numberOfSpinnerIcons = 12;

        private ITimer _timer;
        private int _currentSpinnerIcon;
        private bool _isStarted;

        private readonly TimeSpan _updatingInterval = TimeSpan.FromMilliseconds(100);
        private readonly object _lockObject = new object();

        public SpinnerUpdater(IExperienceNotifyIcon experienceNotifyIcon,
            INotifyIconRepository notifyIconRepository, ITimerFactory timerFactory)
        {
            _experienceNotifyIcon = experienceNotifyIcon;
            _notifyIconRepository = notifyIconRepository;
            _timerFactory = timerFactory;
        }

        public void Start()
        {
            lock (_lockObject)
            {
                if (_isStarted)
                {
                    return;
                }

                _isStarted = true;
                // Preloads all frames so that later ticks only read from the cache.
                LoadIcons();
                // Frame numbers are 1-based to match the resource names.
                _currentSpinnerIcon = 1;
                CreateAndStartTimer();
            }
        }

        public void Stop()
        {
            lock (_lockObject)
            {
                // Ticks that run after Stop see _isStarted false and set no frame; UpdateIcon sets
                // the status icon after calling Stop.
                DisposeTimer();
                _isStarted = false;
            }
        }

        public void Dispose()
        {
            Stop();
            // The repository's ClearCache disposes every cached icon. The repository is a shared
            // singleton, so this also disposes the status icons the feature cached, not only the
            // spinner frames.
            _notifyIconRepository.ClearCache();
        }

        private void CreateAndStartTimer()
        {
            DisposeTimer();
            // The timer is created with a zero due time and the 100 ms interval, and calls
            // TimerOnTick each time it fires.
            _timer = _timerFactory.Create(TimerOnTick, null, TimeSpan.Zero, _updatingInterval);
        }

        private void DisposeTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }

        private void TimerOnTick(object sender)
        {
            lock (_lockObject)
            {
                if (!_isStarted)
                {
                    return;
                }

                // The frame counter wraps. Frames 1 to 11 increment to the next frame. At 12, the
                // test fails, and 12 / 12 gives 1, so the next tick shows Spinner_1 again.
                _experienceNotifyIcon.Icon = _notifyIconRepository.GetIcon($"Spinner_{_currentSpinnerIcon}");
                if (_currentSpinnerIcon < _numberOfSpinnerIcons)
                {
                    _currentSpinnerIcon++;
                    return;
                }
                _currentSpinnerIcon /= _numberOfSpinnerIcons;
            }
        }

        private void LoadIcons()
        {
            for (var i = 1; i <= _numberOfSpinnerIcons; i++)
            {
                _notifyIconRepository.CacheIcon($"Spinner_{i}");
            }
        }
    }
}
