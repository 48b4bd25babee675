/*
 * Keeps a rolling history of the latest gaze points for display. Setting IsTraceEnabled to true
 * subscribes to the coordinate provider's CoordinateChanged event, and setting it to false
 * unsubscribes. Each valid coordinate's display-area X and Y goes through the private GazePoint
 * setter. That setter adds it to a queue capped at BufferCount, copies the queue into GazePoints
 * and raises change notifications unless updates are blocked.
 */
namespace Tobii.GazeViewer.LiveGaze.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using Common;
    using Common.Selection;
    using GazeViewer.Common;
    using Tobii.Licensing.UI.ViewModel;

    public class LiveGazeViewModel : ViewModelBase, ILiveGaze
    {
        /// <summary>
        /// Once the queue holds more than 20 points the oldest are dropped, so GazePoints never
        /// holds more than 20 entries.
        /// </summary>
        private const int BufferCount = 20;
        private readonly ICoordinateProvider _coordinateProvider;
        private bool _isEnabled;
        /// <summary>
        /// While true, points are still buffered but no change notification is raised, so a bound
        /// view keeps its last state until ToggleUpdates is called again.
        /// </summary>
        private bool _blockUpdates = false;
        private readonly Queue<Point> _gazePoint = new Queue<Point>();
        private bool _isGazePointsVisible = true;

        public LiveGazeViewModel(ICoordinateProvider coordinateProvider)
        {
            _coordinateProvider = coordinateProvider;
            IsGazePointsVisible = true;
        }

        public event EventHandler TraceEnabled;
        public event EventHandler TraceDisabled;

        public bool IsTraceEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                // An event is chosen only on a real transition; setting true twice would otherwise
                // subscribe twice and handle each coordinate twice.
                EventHandler handler = null;

                if (!_isEnabled && value)
                {
                    _coordinateProvider.CoordinateChanged += OnGazePointScreenCoordinate;
                    handler = TraceEnabled;
                }
                else if (_isEnabled && !value)
                {
                    _coordinateProvider.CoordinateChanged -= OnGazePointScreenCoordinate;
                    handler = TraceDisabled;
                }
                // The flag is stored before the handler runs, so a TraceEnabled or TraceDisabled
                // handler reading IsTraceEnabled sees the new value.
                _isEnabled = value;

                if (handler != null)
                {
                    handler(this, null);
                }

                NotifyPropertyChanged(() => IsTraceEnabled);
            }
        }

        public bool IsGazePointsVisible
        {
            get { return _isGazePointsVisible; }
            private set
            {
                if (value != _isGazePointsVisible)
                {
                    _isGazePointsVisible = value;
                    NotifyPropertyChanged(() => IsGazePointsVisible);
                }
            }
        }

        /// <summary>
        /// The most recent gaze point available.
        /// </summary>
        public Point GazePoint
        {
            get
            {
                Point res;
                lock (_gazePoint)
                {
                    // With no point received yet this returns a default Point of (0,0).
                    res = _gazePoint.Count != 0 ? _gazePoint.Last() : new Point();
                }
                return res;
            }
            private set
            {
                lock(_gazePoint)
                {
                    _gazePoint.Enqueue(value);
                    while(_gazePoint.Count > BufferCount)
                        _gazePoint.Dequeue();
                    // ToList gives a new list each time, so readers of GazePoints enumerate a copy
                    // rather than the queue itself.
                    GazePoints = _gazePoint.ToList();
                }
                
                // While blocked, 25 incoming points leave only the newest 20 queued, shown at the
                // next unblocked update.
                if (!_blockUpdates)
                {
                    NotifyPropertyChanged(() => GazePoint);
                    NotifyPropertyChanged(() => GazePoints);
                }
            }
        }

        /// <summary>
        /// All the gaze points available in a history list.
        /// </summary>
        public IEnumerable<Point> GazePoints { get; private set; }

        public void ToggleUpdates()
        {
            _blockUpdates = !_blockUpdates;
        }
        
        public void ToggleFeedback()
        {
            IsGazePointsVisible = !IsGazePointsVisible;
        }

        private void OnGazePointScreenCoordinate(object sender, CoordinateChangedEventArgs e)
        {
            // Invalid coordinates are ignored, leaving the history unchanged.
            if (!e.NewCoordinate.IsValid)
                return;

            var area = e.NewCoordinate.DisplayAreaCoordinate;
            GazePoint = new Point(area.X, area.Y);
        }
    }
}
