/*
 * Shows gaze and line data from observable streams in an overlay window on the UI thread, and
 * publishes through the state manager whether that overlay is on. Each data-source method builds a
 * VisualizedGazePointSet on the UI dispatcher, converts incoming positions to pixel space, feeds
 * them to the set, and lists the set in GazePointSets until the returned handle is disposed. The
 * state manager drives IsEnabled through a notifier on the IsEnabled path, and the setter rebuilds
 * the window and pushes the flag to every set. Screen bound changes, whether from the state
 * manager or from enabling, are raised again as ScreenBoundsChanged on the UI dispatcher.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Threading;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Ioc;
using Tobii.Tech.NETCommon.Mathematics;
using Color = System.Windows.Media.Color;
using Tobii.EyeX.Common.Threading;
using Tobii.EyeX.Core.Nodes.Diagnostics;
using Tobii.EyeX.Core.Views;
using Tobii.EyeX.Foundation;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Helpers;
using Point = System.Windows.Point;

namespace Tobii.EyeX.Core
{
    /// <summary>
    /// Serves as both state provider and state getter for a single path, the IsEnabled flag.
    /// </summary>
    internal sealed class EyeDataVisualizer : ObservableBase, IEyeDataVisualizer, IStateProvider, IStateGetter
    {
        private readonly EyeTrackingScreenManager _screenManager;
        private readonly PropertyPath _isEnabledPath = new PropertyPath("EyeDataVisualizer.IsEnabled");

        private bool _isEnabled;
        private readonly Dispatcher _uiDispatcher;
        private readonly ISpaceChanger _spaceChanger;
        private readonly PropertyPath[] _providesPaths;
        private SimpleStateChangedNotifier<bool> _stateChangedNotifier;
        private SimpleStateChangedNotifier<Rectangle> _stateChangedNotifierScreenBounds;
        private EyeDataVisualizerWindow _window;

        /// <summary>
        /// Changed only through AddSet and RemoveSet, which both run on the UI dispatcher.
        /// </summary>
        public ObservableCollection<VisualizedGazePointSet> GazePointSets { get; private set; }

        public event EventHandler<Rectangle> ScreenBoundsChanged;

        public bool IsEnabled
        {
            get { return _isEnabled; }
            // Private, so it is set only by the state notifier created in the constructor; the
            // state manager owns the flag.
            private set
            {
                // Runs synchronously on the UI thread because it creates, shows and closes a WPF
                // window.
                _uiDispatcher.RunOnDispatcher(
                    () =>
                    {
                        // An existing window is closed even when enabling, so setting true twice
                        // leaves one fresh window rather than two.
                        if (_window != null)
                        {
                            _window.DataContext = null;
                            _window.Close();
                            _window = null;
                        }

                        if (value)
                        {
                            _window = new EyeDataVisualizerWindow(this);
                            _window.Show();
                            // The current bounds go through OnScreenBoundsChanged, whose
                            // BeginInvoke queues the event, so it fires after this setter returns
                            // and the window exists.
                            var screenBounds = _screenManager.ScreenBounds;
                            OnScreenBoundsChanged(screenBounds);
                        }

                        // The flag is stored only after the window has been opened or closed.
                        SetProperty(ref _isEnabled, value);

                        // Each existing set gets the new flag; sets added later instead take
                        // _isEnabled when they are constructed.
                        foreach (var gazePointSet in GazePointSets)
                        {
                            gazePointSet.IsEnabled = _isEnabled;
                        }
                    });
            }
        }

        public EyeDataVisualizer(IUiDispatcherProvider uiDispatcherProvider,
            EyeTrackingScreenManager screenManager,
            IRecordAndReplaySignaller recordAndReplaySignaller,
            IStateManager stateManager)
        {
            _uiDispatcher = uiDispatcherProvider.UiDispatcher;
            _screenManager = screenManager;
            // Screen bound updates from the state manager go straight to OnScreenBoundsChanged,
            // which moves them onto the UI thread.
            _stateChangedNotifierScreenBounds = stateManager.CreateSimpleStateChangedNotifier<Rectangle>("eyeTracking.screenBounds",
                OnScreenBoundsChanged);
            // Used by every data-source method to map incoming vectors to pixel coordinates.
            _spaceChanger = Composition.ResolveInstance<ISpaceChanger>();

            GazePointSets = new ObservableCollection<VisualizedGazePointSet>();

            // The signaller is optional; with null, no rewind handling is set up.
            if (recordAndReplaySignaller != null)
            {
                // On a replay rewind, every set drops its dots; the rewindMs amount is ignored.
                recordAndReplaySignaller.RewindReplayMs += rewindMs =>
                {
                    foreach (var gazePointSet in GazePointSets)
                    {
                        gazePointSet.ClearDots();
                    }
                };
            }

            // Filled before AddProvider so that ProvidesPaths is not null when this instance is
            // registered.
            _providesPaths = new[] { _isEnabledPath, };

            stateManager.AddProvider(this);

            // Created last, so state changes can set IsEnabled only once GazePointSets and the
            // provider registration exist.
            _stateChangedNotifier = stateManager.CreateSimpleStateChangedNotifier<bool>(_isEnabledPath,
                isEnabled => IsEnabled = isEnabled);
        }

        private void OnScreenBoundsChangedEvent(Rectangle r)
        {
            if (ScreenBoundsChanged != null)
                ScreenBoundsChanged(this, r);
        }

        private void OnScreenBoundsChanged(Rectangle rectangle)
        {
            // BeginInvoke always queues, even when called on the UI thread, so the event is raised
            // asynchronously and on the UI thread.
            _uiDispatcher.BeginInvoke(new Action(() =>
            {
                OnScreenBoundsChangedEvent(rectangle);
            }));
        }

        public Task<IStateBag> GetState(PropertyPath pathToState)
        {
            // Answers only for the IsEnabled path; any other path yields a completed task holding
            // null rather than a faulted one.
            if (!pathToState.Equals(_isEnabledPath)) 
                return Task.FromResult<IStateBag>(null);

            return Task.FromResult<IStateBag>(StateBag.CreateForValue(_isEnabledPath, _isEnabled));
        }

        public System.Collections.Generic.IEnumerable<PropertyPath> ProvidesPaths => _providesPaths;

        public IDisposable AddGazePointDataSource(IObservable<Vector2> gazePointObservable)
        {
            // The set is built on the UI dispatcher and starts with the current enabled flag.
            var newGazePointDataSource = _uiDispatcher.CreateOnDispatcher(() => new VisualizedGazePointSet(_uiDispatcher, _screenManager, _isEnabled));
            // Subscribe takes no handlers, so points reach the set only through the Do side
            // effect.
            var subscription = gazePointObservable
                .Select(vector => _spaceChanger.ToPixelSpace(vector))
                .Do(gazePoint => newGazePointDataSource.AddNewPoint(new Point(gazePoint.X, gazePoint.Y)))
                .Subscribe();

            AddSet(newGazePointDataSource);

            // Disposing the result ends the subscription and removes the set from GazePointSets
            // through RemoveSet on the UI thread.
            var disposable = new CompositeDisposable();
            disposable.Add(subscription);
            disposable.Add(Disposable.Create(() => RemoveSet(newGazePointDataSource)));

            return disposable;
        }

        public IDisposable AddGazePointDataSource(IObservable<Vector2> gazePointObservable, Color dotColor, double dotSize, int pointWindowSize)
        {
            // Same as the plain overload, but the dot brush, size and PointWindowSize are set in
            // the initializer, which runs on the UI thread together with the constructor.
            var newGazePointDataSource = _uiDispatcher.CreateOnDispatcher(() => new VisualizedGazePointSet(_uiDispatcher, _screenManager, _isEnabled)
            {
                DotColor = new SolidColorBrush(dotColor),
                DotSize = dotSize,
                PointWindowSize = pointWindowSize
            });
            var subscription = gazePointObservable
                .Select(vector => _spaceChanger.ToPixelSpace(vector))
                .Do(gazePoint => newGazePointDataSource.AddNewPoint(new Point(gazePoint.X, gazePoint.Y)))
                .Subscribe();

            AddSet(newGazePointDataSource);

            var disposable = new CompositeDisposable();
            disposable.Add(subscription);
            disposable.Add(Disposable.Create(() => RemoveSet(newGazePointDataSource)));

            return disposable;
        }

        public IDisposable AddLineDataSource(IObservable<Vector2> source)
        {
            // The false and true arguments sit in the showDots and showLines positions used by
            // AddDataSource, so this set draws lines without dots.
            var newGazePointDataSource = _uiDispatcher.CreateOnDispatcher(() => new VisualizedGazePointSet(_uiDispatcher, false, true, _screenManager, _isEnabled));
            var subscription = source
                .Select(vector => _spaceChanger.ToPixelSpace(vector))
                .Do(gazePoint => newGazePointDataSource.AddNewPoint(new Point(gazePoint.X, gazePoint.Y)))
                .Subscribe();

            AddSet(newGazePointDataSource);

            var disposable = new CompositeDisposable();
            disposable.Add(subscription);
            disposable.Add(Disposable.Create(() => RemoveSet(newGazePointDataSource)));

            return disposable;
        }

        public IDisposable AddLineDataSource(IObservable<Vector2> source, Color lineColor, double lineThickness, int pointWindowSize)
        {
            // Line variant with brush, thickness and window size set at creation on the UI thread.
            var newGazePointDataSource = _uiDispatcher.CreateOnDispatcher(() => new VisualizedGazePointSet(_uiDispatcher, false, true, _screenManager, _isEnabled)
            {
                LineColor = new SolidColorBrush(lineColor),
                LineThickness = lineThickness,
                PointWindowSize = pointWindowSize
            });
            var subscription = source
                .Select(vector => _spaceChanger.ToPixelSpace(vector))
                .Do(gazePoint => newGazePointDataSource.AddNewPoint(new Point(gazePoint.X, gazePoint.Y)))
                .Subscribe();

            AddSet(newGazePointDataSource);

            var disposable = new CompositeDisposable();
            disposable.Add(subscription);
            disposable.Add(Disposable.Create(() => RemoveSet(newGazePointDataSource)));

            return disposable;
        }

        public IDisposable AddDataSource(IObservable<Tuple<Vector2, double, Color>> source, Color lineColor, double lineThickness, int pointWindowSize, bool showDots, bool showLines)
        {
            var newGazePointDataSource = _uiDispatcher.CreateOnDispatcher(() => new VisualizedGazePointSet(_uiDispatcher, showDots, showLines, _screenManager, _isEnabled)
            {
                LineColor = new SolidColorBrush(lineColor),
                LineThickness = lineThickness,
                PointWindowSize = pointWindowSize
            });
            // Only the position is mapped to pixel space; the double and the Color in each tuple
            // pass through unchanged to AddNewPoint.
            var subscription = source
                .Select(data => Tuple.Create(_spaceChanger.ToPixelSpace(data.Item1), data.Item2, data.Item3))
                .Do(data => newGazePointDataSource.AddNewPoint(new Point(data.Item1.X, data.Item1.Y), data.Item2, data.Item3))
                .Subscribe();

            AddSet(newGazePointDataSource);

            var disposable = new CompositeDisposable();
            disposable.Add(subscription);
            disposable.Add(Disposable.Create(() => RemoveSet(newGazePointDataSource)));

            return disposable;
        }

        /// <summary>
        /// Raises Step synchronously on the caller's thread; the handler is copied first so an
        /// unsubscribe after the null check cannot lead to a null call.
        /// </summary>
        public void SendStep()
        {
            var handler = Step;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public event EventHandler Step;

        /// <summary>
        /// Collection changes go through the UI dispatcher and block the caller until done when it
        /// runs on another thread.
        /// </summary>
        private void AddSet(VisualizedGazePointSet set)
        {
            _uiDispatcher.RunOnDispatcher(() => GazePointSets.Add(set));
        }

        private void RemoveSet(VisualizedGazePointSet set)
        {
            _uiDispatcher.RunOnDispatcher(() => GazePointSets.Remove(set));
        }
    }
}
