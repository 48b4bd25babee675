/*
 * Drives a touch visualization window and an optional gaze trace side by side: showing, moving and
 * hiding go to both, and the last position is remembered. Initialize must run before showing, and
 * repeat calls do nothing. While gaze visualization runs, a background task calls the trace's
 * Update about every 12 ms. Stopping is deferred by 1000 ms through a throttled invoker, so a
 * ContinueGazeVisualization call inside that window prevents the stop. When the stop fires it
 * cancels the token source, and the loop itself disposes that source and clears the field.
 */
using System.Threading;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Interaction.Core.Views;
using System.Threading.Tasks;

namespace Tobii.EyeX.Interaction.Core.Visualizers
{
    public class EyeTouchVisualization : IEyeTouchVisualization
    {
        private readonly ITouchVisualizationWindow _eyeTouchVisualizationWindow;
        private readonly IGazeTraceVisualization _gazeTraceVisualization;
        /// <summary>
        /// Used only to schedule the deferred stop of the gaze loop.
        /// </summary>
        private readonly ThrottledInvoker _gazeVisualizationCancelationTimer;

        private const int GazeTraceVisualizationTaskDelay = 12;
        private bool _initialized;
        private Vector2 _lastPosition;
        private int _size;
        /// <summary>
        /// This is the source of the current loop; null or cancelled means no live loop. Only the
        /// loop that owns it clears it, through CompareExchange.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        public Vector2 LastVisualizationPoint => _lastPosition;
        public bool IsRunning { get; private set; }

        public EyeTouchVisualization(ITouchVisualizationWindow eyeTouchVisualizationWindow, IGazeTraceVisualization gazeTraceVisualization, ITimerFactory timerFactory)
        {
            _eyeTouchVisualizationWindow = eyeTouchVisualizationWindow;
            _gazeTraceVisualization = gazeTraceVisualization;
            _gazeVisualizationCancelationTimer = new ThrottledInvoker(timerFactory);
        }

        public void Initialize()
        {
            if (_initialized) return;
            _initialized = true;
            // The diameter is fixed at 40 here, not read from settings.
            _size = 40;
            _eyeTouchVisualizationWindow.Init(_size, 0.2);
            // The gaze trace is optional, so every use of it is null-conditional.
            _gazeTraceVisualization?.Initialize();
        }

        public void ShowAt(Vector2 position, ScreenInformation screenInformation, TouchVisualizationBrightness brightness)
        {
            _lastPosition = position;

            _eyeTouchVisualizationWindow.ShowAt(position, brightness);

            _gazeTraceVisualization?.ShowAt(position, screenInformation);
        }

        public void Hide()
        {
            _eyeTouchVisualizationWindow.HideSelf();

            _gazeTraceVisualization?.Hide();
        }

        public void MoveTo(Vector2 position, ScreenInformation screenInformation)
        {
            // MoveTo can be called without a prior ShowAt: a hidden window is first shown at the
            // target with Low brightness, then moved.
            if (!_eyeTouchVisualizationWindow.IsVisible)
                ShowAt(position, screenInformation, TouchVisualizationBrightness.Low);

            _lastPosition = position;

            _eyeTouchVisualizationWindow.MoveTo(_lastPosition, TouchVisualizationBrightness.Low);

            _gazeTraceVisualization?.MoveTo(position, screenInformation);
        }

        public void StartGazeVisualization()
        {
            // Keeps a live loop running; a source that is already cancelled is replaced by a new
            // one with its own loop.
            var currentSource = _cancellationTokenSource;
            if (currentSource != null && !currentSource.IsCancellationRequested) return;
            var cancellationTokenSource = new CancellationTokenSource();
            _cancellationTokenSource = cancellationTokenSource;

            // Set true on each new loop, and set false only by a loop that still owns the current
            // source.
            IsRunning = true;

            Task.Run(() =>
            {
                var cancellationToken = cancellationTokenSource.Token;
                // Polls roughly every 12 ms until cancelled; the loop itself disposes its source
                // and clears it if still current so the next Start creates a new one.
                while (true)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        // The field is cleared only if it still points at this loop's source. If a
                        // later Start has already replaced it, IsRunning stays true for the newer
                        // loop.
                        if (Interlocked.CompareExchange(ref _cancellationTokenSource, null, cancellationTokenSource) == cancellationTokenSource)
                            IsRunning = false;
                        cancellationTokenSource.Dispose();
                        this.LogInfo("EyeTouchVisualization: Gaze Visualization Aborted.");
                        return;
                    }
                    _gazeTraceVisualization?.Update();
                    // The delay is awaited synchronously and takes no token, so a cancel is
                    // noticed at the next check, at most about one delay later.
                    Task.Delay(GazeTraceVisualizationTaskDelay).Wait();
                }
            }, cancellationTokenSource.Token);
        }

        public void StopGazeVisualization()
        {
            // Schedules OnStopGazeVisualization 1000 ms from now; ContinueGazeVisualization can
            // stop it before it fires.
            _gazeVisualizationCancelationTimer?.Reset();
            _gazeVisualizationCancelationTimer?.Trigger(OnStopGazeVisualization, 1000, TriggerMethod.Delay);
            this.LogInfo("EyeTouchVisualization: Stopping Gaze Visualization in 1000 ms.");
        }

        public void ContinueGazeVisualization()
        {
            // Only a pending stop is prevented. Once the stop has fired, the loop is gone and
            // StartGazeVisualization must be called again.
            _gazeVisualizationCancelationTimer?.TryStop();
            this.LogInfo("EyeTouchVisualization: Continuing Gaze Visualization.");
        }

        private void OnStopGazeVisualization()
        {
            // Cancel only signals the loop; disposal and clearing of the field happen inside the
            // loop.
            _cancellationTokenSource?.Cancel();
            this.LogInfo("EyeTouchVisualization: Gaze Visualization (Task) Canceled.");
        }
    }
}
