/*
 * Plays a recorded time interval back on its own high-priority thread at roughly 30 frames per
 * second, mapping elapsed clock time onto recorded time. Each frame moves the view model's middle
 * timeline marker, rebuilds the heatmap and gaze plot images when they are visible, and switches
 * to the closest screenshot; every UI change is queued on the view model's dispatcher.
 * AnimationInProgress is the flag shared between threads: Animate sets it, StopAnimation clears
 * it, and the loop polls it between steps so a stop takes effect mid-frame. HeatmapPlayer and
 * GazePlotPlayer must be assigned before StartAnimation, because Animate calls both without
 * checks.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Tobii.GazeViewer.Common.EyeTracking.GazePlots;
using Tobii.GazeViewer.Common.EyeTracking.Heatmaps;
using Tobii.GazeViewer.Common.ScreenCapture;
using Tobii.GazeViewer.Common.Time;
using ZalreRia.SharedComponents.Logging;

namespace Tobii.GazeViewer.Visualization
{
    using ViewModels;

    internal class AnimationHandler
    {
        /// <summary>
        /// Target frame rate; the per-frame budget is the integer 1000 / 30 = 33 ms.
        /// </summary>
        private const int Fps = 30;
        /// <summary>
        /// Milliseconds slept after AnimationStarted is raised and before the playback clock
        /// starts.
        /// </summary>
        private const int DelayAnimationStart = 100;
        /// <summary>
        /// Milliseconds the last frame stays on screen before AnimationStopped is raised.
        /// </summary>
        private const int DelayAnimationEnd = 1000;

        private readonly VisualizationWindowViewModel _outer;
        private readonly TimeProvider _timeProvider;
        private readonly HeatmapImageBuilder _heatmapImageBuilder;
        private readonly GazePlotImageBuilder _gazePlotImageBuilder;
        /// <summary>
        /// Time-provider reading, in microseconds, taken when the playback clock started; every
        /// frame's animation time is measured from it.
        /// </summary>
        private long _animationStart;
        /// <summary>
        /// The thread built in the constructor is never started; it only answers the first IsAlive
        /// check, after which StartAnimation replaces it.
        /// </summary>
        private Thread _thread;

        public event EventHandler AnimationStarted;
        public event EventHandler AnimationStopped;

        public IHeatmapPlayer HeatmapPlayer { get; set; }
        public IGazePlotPlayer GazePlotPlayer { get; set; }

        public bool AnimationInProgress { get; set; }
        public long AnimationBeginning { get; set; }
        public long AnimationEnd { get; set; }

        public AnimationHandler(VisualizationWindowViewModel visualizationWindowViewModel, TimeProvider timeProvider,
            HeatmapImageBuilder heatmapImageBuilder, GazePlotImageBuilder gazePlotImageBuilder)
        {
            _outer = visualizationWindowViewModel;
            _timeProvider = timeProvider;
            _heatmapImageBuilder = heatmapImageBuilder;
            _gazePlotImageBuilder = gazePlotImageBuilder;
            _thread = new Thread(Animate) { Priority = ThreadPriority.Highest };
        }

        /// <summary>
        /// Clears the shared flag and raises AnimationStopped synchronously on the calling thread,
        /// which may be the UI thread or the animation thread (through DelayedStopAnimation), so
        /// handlers must cope with either.
        /// </summary>
        public void StopAnimation()
        {
            AnimationInProgress = false;
            var handler = AnimationStopped;
            if (handler != null)
            {
                var args = new EventArgs();
                handler.Invoke(this, args);
            }
        }

        /// <summary>
        /// Acts as a toggle: starts a fresh playback thread when none is running; if the thread is
        /// still alive but the flag is already cleared, it issues another stop instead of starting
        /// a second thread.
        /// </summary>
        public void StartAnimation(TimeInterval timeInterval)
        {
            if (AnimationInProgress)
            {
                return;
            }
            // The interval is stored before the thread starts because Animate reads both bounds as
            // soon as it runs.
            AnimationBeginning = timeInterval.Start;
            AnimationEnd = timeInterval.End;
            if (!_thread.IsAlive)
            {
                try
                {
                    // A finished Thread cannot be restarted, so each playback gets a new instance.
                    _thread = new Thread(Animate) { Priority = ThreadPriority.Highest };
                    _thread.Start();
                }
                catch (ThreadStateException ex)
                {
                    Log.Error("Could not start the animation due to the animation thread being in an invalid ThreadState.", ex);
                }
                catch (OutOfMemoryException ex)
                {
                    Log.Error("Could not start the animation due to there not being enough memory for the animation thread to start.", ex);
                }
            }
            else
            {
                StopAnimation();
            }
        }

        private void Animate()
        {
            var screenshotPropertiesList = ScreenshotPropertiesList.Instance;
            var totalAnimationTime = AnimationEnd - AnimationBeginning;
            // Starting at -1 guarantees the first frame always sends a screenshot update.
            var lastFrameIndex = -1;
            // Resetting the players makes frame construction start over from the beginning of the
            // interval.
            HeatmapPlayer.ResetPlayer();
            GazePlotPlayer.ResetPlayer();
            AnimationInProgress = true;

            var handler = AnimationStarted;
            if (handler != null)
            {
                     var args = new EventArgs();
                     handler.Invoke(this, args);
            }

            // The clock starts only after this pause, so the start-up delay does not eat into the
            // playback time.
            Thread.Sleep(DelayAnimationStart);
            
            _animationStart = _timeProvider.ElapsedMicroseconds;
            
            var profilingCounter = 0;
            while (AnimationInProgress)
            {
                var animationTime = (long)System.Math.Round((double) (_timeProvider.ElapsedMicroseconds - _animationStart));
                // A completed frame is still drawn, clamped to AnimationEnd, and the loop breaks
                // only afterwards, so the final image shows the end of the interval.
                var animationComplete = animationTime > totalAnimationTime;

                var timelineWidth = _outer.UpperTimelineValue - _outer.LowerTimelineValue;
                // Example: lower 0, upper 200, total 10,000,000 µs, animationTime 2,500,000 µs
                // gives 0.25 and a middle value of 50; Min caps any overshoot at the upper value.
                var timelineTimeRelation = animationTime / (double)totalAnimationTime;
                var middleTimelineValue = System.Math.Min(_outer.LowerTimelineValue + timelineTimeRelation * timelineWidth, _outer.UpperTimelineValue);

                // The value is computed on this thread and captured in the lambda; only the
                // property assignment runs on the dispatcher, at Background priority.
                _outer.InvokeOnDispatcher(DispatcherPriority.Background, () =>
                                                                            {
                                                                                _outer.MiddleTimelineValue = middleTimelineValue;
                                                                            });
                

                var timestampBeforeGeneratingImages = _timeProvider.ElapsedMicroseconds;

                // Animation time is added to the interval start and capped at its end, e.g. start
                // 1,000,000 plus 12,000,000 against end 10,000,000 gives 10,000,000.
                var currentTimestamp = System.Math.Min(AnimationBeginning + animationTime, AnimationEnd);
                var shouldPlayHeatmap = _outer.HeatmapVisible;
                var shouldPlayGazePlot = _outer.GazePlotVisible;
                // The flag is checked again because a stop may have arrived while this frame was
                // being prepared.
                if (AnimationInProgress)
                {
                    if (shouldPlayHeatmap)
                    {
                        // The intensity map is built on the animation thread; only the conversion
                        // to an image source runs on the dispatcher.
                        var intensityMap = HeatmapPlayer.ConstructIntensityMapForVideoFrame(currentTimestamp);
                        _outer.InvokeOnDispatcher(DispatcherPriority.Background, () =>
                                                                                {
                                                                                    _outer.HeatmapImageSource = _heatmapImageBuilder.GenerateImage(intensityMap);
                                                                                });

                    }

                    if (shouldPlayGazePlot)
                    {
                        var gazePlot = GazePlotPlayer.ConstructGazePlotForVideoFrame(currentTimestamp);
                        _gazePlotImageBuilder.Opacity = 160;
                        _outer.InvokeOnDispatcher(DispatcherPriority.Background, () =>
                                                                                {
                                                                                    _outer.GazePlotImageSource = _gazePlotImageBuilder.GenerateImage(gazePlot);
                                                                                });
                    }

                    
                }

                // A screenshot update is queued only when the closest index changes.
                // lastFrameIndex advances only after an update is sent, so a null lookup is
                // retried on the next frame.
                var frameIndex = screenshotPropertiesList.FindClosestIndex(currentTimestamp);
                if (frameIndex != lastFrameIndex)
                {
                    var screenshotProperties = screenshotPropertiesList.Get(frameIndex);
                    if (screenshotProperties != null && AnimationInProgress)
                    {
                        _outer.InvokeOnDispatcher(DispatcherPriority.Background, () =>
                                                                                 {
                                                                                     _outer.UpdateScreenshot(screenshotProperties.Timestamp);
                                                                                 });
                        lastFrameIndex = frameIndex;
                    }
                }

                // Every 50th iteration, about every 1.7 s at 30 fps, a full garbage collection is
                // forced on this thread.
                if (++profilingCounter % 50 == 0)
                {
                    System.GC.Collect();
                }

                if (animationComplete)
                {
                    break;
                }

                var timestampAfterGeneratingImages = _timeProvider.ElapsedMicroseconds;
                var passed = timestampAfterGeneratingImages - timestampBeforeGeneratingImages;
                // Sleeps for whatever remains of the 33 ms budget; e.g. 12,000 µs of work becomes
                // 12 ms, leaving 21 ms; work over 33 ms skips the sleep.
                var millisecondsToSleep = 1000 / Fps - (int)(passed / 1000);
                if (millisecondsToSleep > 0 && AnimationInProgress)
                {
                    Thread.Sleep(millisecondsToSleep);
                }
            }
            DelayedStopAnimation();
        }

        /// <summary>
        /// Spins without sleeping for up to DelayAnimationEnd, converted to microseconds to match
        /// the provider, and ends early if another caller clears the flag. StopAnimation is then
        /// raised from the animation thread, even if a stop was already issued.
        /// </summary>
        private void DelayedStopAnimation()
        {
            var startTimestamp = _timeProvider.ElapsedMicroseconds;
            var waitTime = TimeSpan.FromMilliseconds(DelayAnimationEnd).ToMicrosecondTime();
            do
            {
            } while (AnimationInProgress && _timeProvider.ElapsedMicroseconds - startTimestamp < waitTime);
            StopAnimation();
        }
    }
}
