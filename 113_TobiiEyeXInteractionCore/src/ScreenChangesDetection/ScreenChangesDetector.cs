/*
 * Watches each screen for changed regions and reports them to subscribed listeners from one
 * background thread. Only one instance may exist at a time, and the constructor builds per-screen
 * detectors through the factory, rebuilding them when display settings change or a detection
 * returns null. The thread blocks until a listener subscribes. Each cycle then refreshes the
 * listeners' regions of interest, runs in parallel the detectors whose screens touch those
 * regions, merges overlapping rectangles and gives each listener the filtered ones that meet its
 * region. Cycles repeat every TimerInterval, or sooner when RunDetectionOnce signals, and Dispose
 * wakes and joins the thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Interaction.Core.Utils;

namespace Tobii.EyeX.Interaction.Core.ScreenChangesDetection
{
    public sealed class ScreenChangesDetector : DisposableBaseWithoutFinalizer, IScreenChangesDetector
    {
        #region Constants

        /// <summary>
        /// A rectangle passes the default filter only if both sides exceed this, so 25x30 passes
        /// but 24x100 is rejected.
        /// </summary>
        private const int MinElementSize = 24;
        private const int MaxMergeIterationsCount = 10;
        /// <summary>
        /// Two rectangles merge when this fraction of their union's area is at most the sum of
        /// their own areas.
        /// </summary>
        private const double MinUnionAreaPercentageToMergeRects = 0.8;
        private const double DefaultTimerIntervalMs = 400;

        #endregion

        #region Static members

        /// <summary>
        /// Set to 1 by the constructor and back to 0 at the end of disposal, so a new instance can
        /// be created only after the previous one is disposed.
        /// </summary>
        private static int _instanceCreated = 0;
        private readonly Func<Rectangle, bool> _defaultFilter = r => r.Width > MinElementSize && r.Height > MinElementSize;

        #endregion

        #region Private members

        private readonly List<IScreenChangesListener> _clients = new List<IScreenChangesListener>();
        private readonly Thread _detectionThread;
        private readonly List<ISingleScreenChangesDetector> _detectors = new List<ISingleScreenChangesDetector>();
        private readonly AutoResetEvent _runDetectionEvent;
        private readonly ManualResetEvent _clientsSubscribed;
        /// <summary>
        /// Signalled at the end of every cycle, including failed ones, so RunDetectionOnce(true)
        /// always gets released.
        /// </summary>
        private readonly AutoResetEvent _detectionCycleCompletedEvent;

        #endregion

        #region Constructor

        public ScreenChangesDetector()
        {
            // The compare-exchange is atomic, so two threads constructing at once cannot both
            // pass.
            if (Interlocked.CompareExchange(ref _instanceCreated, 1, 0) == 1)
            {
                throw new InvalidOperationException("Creating of two instances of ScreenChangesDetector is forbidden");
            }
            // A test can assign the factory and notifier statics before construction; the defaults
            // are created only when nothing was assigned.
            if (ScreenChangesDetectorFactory == null)
            {
                ScreenChangesDetectorFactory = new ScreenChangesDetectorFactory();
            }

            if (DisplaySettingsChangedNotifier == null)
            {
                DisplaySettingsChangedNotifier = new DisplaySettingsChangedNotifier();
            }

            _detectionCycleCompletedEvent = new AutoResetEvent(false);

            // Builds the detectors before subscribing to display changes, so the event handler
            // never finds the list in an unbuilt state.
            Configure();

            DisplaySettingsChangedNotifier.DisplaySettingsChanged += OnDisplaySettingsChanged;

            TimerInterval = TimeSpan.FromMilliseconds(DefaultTimerIntervalMs);

            _runDetectionEvent = new AutoResetEvent(false);
            _clientsSubscribed = new ManualResetEvent(false);
            _detectionThread = new Thread(RunDetectionLoop) {IsBackground = true, Name = "Screen Changes Detection Thread"};
            _detectionThread.Start();
        }

        #endregion

        #region Public/Internal methods

        /// <summary>
        /// The longest wait between cycles, 400 ms by default; a RunDetectionOnce signal ends the
        /// wait early.
        /// </summary>
        public TimeSpan TimerInterval { get; set; }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while other threads
        /// subscribe or unsubscribe.
        /// </summary>
        public List<IScreenChangesListener> Clients
        {
            get
            {
                lock (_clients)
                {
                    return _clients.ToList();
                }
            }
        }

        internal static IScreenChangesDetectorFactory ScreenChangesDetectorFactory { private get; set; }

        internal static IDisplaySettingsChangedNotifier DisplaySettingsChangedNotifier { private get; set; }

        public void Subscribe(IScreenChangesListener client)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().ToString());
            }

            lock (_clients)
            {
                _clients.Add(client);

                // The manual-reset event stays set while any client is subscribed, which lets the
                // detection thread run cycle after cycle.
                _clientsSubscribed.Set();
            }
        }

        public void Unsubscribe(IScreenChangesListener client)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().ToString());
            }

            lock (_clients)
            {
                _clients.Remove(client);

                if (_clients.Count == 0)
                {
                    // With no clients left, the thread blocks at the top of its next cycle until
                    // someone subscribes again.
                    _clientsSubscribed.Reset();
                }
            }
        }

        public void RunDetectionOnce(bool waitForCompletion = false)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().ToString());
            }
            // With no clients, no cycle would run, so the call returns even when waitForCompletion
            // is true and waiting would block forever.
            if (_clients.Count == 0)
            {
                return;
            }
            // The reset comes before the run signal so that a completion signalled by an earlier
            // cycle cannot release this wait early.
            _detectionCycleCompletedEvent.Reset();
            _runDetectionEvent.Set();

            if (waitForCompletion)
            {
                _detectionCycleCompletedEvent.WaitOne();
            }
        }

        #endregion

        #region DisposableBaseWithoutFinalizer methods

        protected override void DisposeManagedResources()
        {
            // Both events are set so the thread wakes from whichever wait it is blocked in and can
            // reach its IsDisposed check; Join then waits for it to end.
            _runDetectionEvent.Set();

            _clientsSubscribed.Set();

            _detectionThread.Join();

            DisplaySettingsChangedNotifier.DisplaySettingsChanged -= OnDisplaySettingsChanged;

            // The static factory is disposed and cleared, so the next instance creates a fresh
            // default unless another one is injected.
            ScreenChangesDetectorFactory.Dispose();
            ScreenChangesDetectorFactory = null;

            base.DisposeManagedResources();

            _instanceCreated = 0;
        }

        #endregion

        #region Private methods

        private void RunDetectionLoop()
        {
            while (true)
            {
                _clientsSubscribed.WaitOne();

                if (IsDisposed)
                {
                    return;
                }

                // Without detectors, each client is told its whole region of interest changed, and
                // the loop retries after one second.
                if (!IsConfigurationValid())
                {
                    NotifyClientsAboutException();
                    _detectionCycleCompletedEvent.Set();
                    Thread.Sleep(1000);
                    continue;
                }

                try
                {
                    List<ISingleScreenChangesDetector> screenChangesDetectors;
                    lock (_detectors)
                    {
                        // Regions are refreshed first so the screen selection below and the final
                        // intersection tests use current regions.
                        Clients.ForEach(t => t.UpdateRegionOfInterest());
                        screenChangesDetectors = _detectors.Where(detector =>
                        {
                            var detectorRectangle = detector.ScreenRectangle;
                            detectorRectangle.Inflate(-1, -1);
                            return Clients.Any(client => client.RegionOfInterest.IntersectsWith(detectorRectangle));
                        }).ToList();
                    }

                    var results = new ConcurrentBag<List<Rectangle>>();
                    lock (_detectors)
                    {
                        Parallel.ForEach(screenChangesDetectors, screen => results.Add(screen.RunDetection()));
                    }

                    // A null result from a detector counts as a failure: clients get their full
                    // regions and the detectors are rebuilt; continue still runs the finally
                    // block.
                    if (results.Any(t => t == null))
                    {
                        NotifyClientsAboutException();
                        Configure();
                        continue;
                    }

                    // Rectangles from all screens go into one list and are merged together.
                    List<Rectangle> result = MergeScreensResults(results.SelectMany(t => t).ToList());
                    if (result.Count == 0)
                    {
                        // An empty merge result sends no notification, so listeners are never
                        // called with an empty list.
                        continue;
                    }
                    Clients.Where(client => result.Any(t => t.IntersectsWith(client.RegionOfInterest)))
                        .ToList()
                        .ForEach(client =>
                        {
                            // A client without its own filter gets the default minimum-size
                            // filter.
                            Func<Rectangle, bool> filter = client.Filter ?? _defaultFilter;
                            var clientResults = result.Where(r => filter(r) && r.IntersectsWith(client.RegionOfInterest)).ToList();
                            if (clientResults.Count > 0)
                            {
                                client.OnRectanglesChanged(clientResults);
                            }
                        });
                }
                catch (Exception)
                {
                }
                finally
                {
                    // Runs on every path, including continue and swallowed exceptions, so waiters
                    // are released and the cycle pauses before repeating.
                    _detectionCycleCompletedEvent.Set();
                    if (IsDisposed == false)
                    {
                        _runDetectionEvent.WaitOne(TimerInterval);
                    }
                }
            }
        }

        private void OnDisplaySettingsChanged(object sender, EventArgs e)
        {
            Configure();
        }

        /// <summary>
        /// Disposes the old detectors before building new ones. If the factory throws, the list
        /// stays empty, and IsConfigurationValid retries on the next cycle. The lock keeps
        /// display-change callbacks from rebuilding the list while the loop reads it.
        /// </summary>
        private void Configure()
        {
            lock (_detectors)
            {
                _detectors.ForEach(t => t.Dispose());
                _detectors.Clear();
                try
                {
                    _detectors.AddRange(ScreenChangesDetectorFactory.CreateAll());
                }
                catch
                {
                    _detectors.Clear();
                }
            }
        }

        /// <summary>
        /// The snapshot is taken under the lock and the callbacks run outside it, so a listener may
        /// subscribe or unsubscribe from inside its callback.
        /// </summary>
        private void NotifyClientsAboutException()
        {
            List<IScreenChangesListener> clients;
            lock (_clients)
            {
                clients = _clients.ToList();
            }
            clients.ForEach(t => t.OnRectanglesChanged(new List<Rectangle>() { t.RegionOfInterest }));
        }

        /// <summary>
        /// An empty detector list gets one rebuild attempt before the configuration is declared
        /// invalid.
        /// </summary>
        private bool IsConfigurationValid()
        {
            lock (_detectors)
            {
                if (_detectors.Count != 0)
                {
                    return true;
                }

                Configure();
                return _detectors.Count != 0;
            }
        }

        /// <summary>
        /// Greedy pairwise merging that changes and returns the list it was given. In each pass, a
        /// rectangle takes part in at most one merge, with the first later rectangle that
        /// qualifies. Passes stop when nothing merges or after ten. For example, two rectangles of
        /// area 100 with a union of area 200 merge, since 0.8 x 200 = 160 &lt;= 200; if their union
        /// had area 400, 320 &gt; 200 and they stay apart.
        /// </summary>
        private List<Rectangle> MergeScreensResults(List<Rectangle> rects)
        {
            int iterationsDone = 0;

            var rectsToAdd = new HashSet<Rectangle>();
            var rectanglesUsed = new HashSet<Rectangle>();

            while (iterationsDone++ < MaxMergeIterationsCount)
            {
                rectsToAdd.Clear();
                rectanglesUsed.Clear();

                for (int j = 0; j < rects.Count - 1; j++)
                {
                    if (rectanglesUsed.Contains(rects[j]))
                    {
                        continue;
                    }

                    for (int k = j + 1; k < rects.Count; k++)
                    {
                        if (rectanglesUsed.Contains(rects[k]))
                        {
                            continue;
                        }

                        Rectangle unitedRect = rects[j];
                        unitedRect.Union(rects[k]);
                        if (unitedRect.Area * MinUnionAreaPercentageToMergeRects <= rects[j].Area + rects[k].Area)
                        {
                            rectsToAdd.Add(unitedRect);
                            rectanglesUsed.Add(rects[j]);
                            rectanglesUsed.Add(rects[k]);
                            break;
                        }
                    }
                }

                if (rectsToAdd.Count == 0)
                {
                    break;
                }

                // Merged inputs are removed by value and the unions are appended, so the next pass
                // can merge a union with further rectangles.
                List<Rectangle> rectsUnited = rectanglesUsed.ToList();
                rectsUnited.ForEach(t => rects.Remove(t));
                rects.AddRange(rectsToAdd);
            }

            return rects;
        }

        #endregion
    }
}
