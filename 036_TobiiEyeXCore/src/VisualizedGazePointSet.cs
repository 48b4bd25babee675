using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Tobii.EyeX.Common;
using Tobii.EyeX.Foundation;
using Color = System.Windows.Media.Color;

namespace Tobii.EyeX.Core
{
    /// <summary>
    /// The recent points of one visualized data source, as dots and/or a line, in pixels relative to
    /// the tracked screen. Only the newest PointWindowSize points are kept.
    /// </summary>
    public sealed class VisualizedGazePointSet : ObservableBase
    {
        private readonly Dispatcher _dispatcher;
        private readonly EyeTrackingScreenManager _screenManager;
        private bool _isEnabled;

        public VisualizedGazePointSet(Dispatcher dispatcher, EyeTrackingScreenManager screenManager, bool isEnabled)
            : this(dispatcher, true, false, screenManager, isEnabled)
        {
        }

        public VisualizedGazePointSet(Dispatcher dispatcher, bool showDots, bool showLines, EyeTrackingScreenManager screenManager, bool isEnabled)
        {
            _dispatcher = dispatcher;
            _screenManager = screenManager;
            _isEnabled = isEnabled;
            ShowDots = showDots;
            ShowLines = showLines;
        }

        public bool ShowDots { get; private set; }

        public bool ShowLines { get; private set; }

        public Brush DotColor { get; set; } = Brushes.Red;

        public double DotSize { get; set; } = 10.0;

        public Brush LineColor { get; set; } = Brushes.Blue;

        public double LineThickness { get; set; } = 2.0;

        public int PointWindowSize { get; set; } = 1;

        public ObservableCollection<VisualizedGazePoint> Dots { get; } = new ObservableCollection<VisualizedGazePoint>();

        public PointCollection LinePoints { get; private set; } = new PointCollection();

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { SetProperty(ref _isEnabled, value); }
        }

        public void AddNewPoint(Point point)
        {
            AddNewPoint(point, DotSize, DotColor);
        }

        public void AddNewPoint(Point point, double size, Color color)
        {
            AddNewPoint(point, size, new SolidColorBrush(color));
        }

        public void ClearDots()
        {
            _dispatcher.RunOnDispatcher(() =>
            {
                Dots.Clear();
                LinePoints = new PointCollection();
                NotifyPropertyChanged(nameof(LinePoints));
            });
        }

        private void AddNewPoint(Point point, double size, Brush brush)
        {
            var screenBounds = _screenManager.ScreenBounds;
            var relative = new Point(point.X - screenBounds.X, point.Y - screenBounds.Y);
            _dispatcher.BeginInvoke(new System.Action(() =>
            {
                if (ShowDots)
                {
                    Dots.Add(new VisualizedGazePoint(relative, size, brush));
                    while (Dots.Count > PointWindowSize)
                    {
                        Dots.RemoveAt(0);
                    }
                }

                if (ShowLines)
                {
                    var points = new PointCollection(LinePoints) { relative };
                    while (points.Count > PointWindowSize)
                    {
                        points.RemoveAt(0);
                    }

                    LinePoints = points;
                    NotifyPropertyChanged(nameof(LinePoints));
                }
            }));
        }
    }

    /// <summary>
    /// One drawn dot: its top-left corner, size and fill.
    /// </summary>
    public sealed class VisualizedGazePoint
    {
        public VisualizedGazePoint(Point center, double size, Brush brush)
        {
            Left = center.X - size / 2;
            Top = center.Y - size / 2;
            Size = size;
            Brush = brush;
        }

        public double Left { get; private set; }

        public double Top { get; private set; }

        public double Size { get; private set; }

        public Brush Brush { get; private set; }
    }
}
