/*
 * Transparent overlay that, while visible, redraws every 200 ms. Each pass removes search-point
 * dots older than 100 ms, clears the rectangles, labels and ellipses from the last pass, draws
 * interactor bounds coloured by behaviour and adds a dot for the current gaze point. Search points
 * arrive through the view model's SearchPointAdded event, which is subscribed only while the
 * overlay is enabled. Each one becomes a small orange dot, timestamped in _drawnPoints. Toggle
 * switches between Enable and Disable on the UI thread, and the timer's callbacks are marshalled
 * there too, because every canvas change must happen on that thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Caliburn.Micro;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Common.Interop;
using Tobii.Tech.NETCommon.Interop;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.EyeX.Interaction.Core.Views;
using Tobii.Interaction;
using Tobii.Interaction.Framework;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;
using Rectangle = Tobii.Tech.NETCommon.Mathematics.Rectangle;
using IEyeTrackingScreenProvider = Tobii.EyeX.Interaction.TemporaryCommon.IEyeTrackingScreenProvider;

namespace Tobii.EyeX.Interaction.Views
{
    public sealed partial class InteractorsVisualizerWindow : NotCloseableOverlayWindow, IDisposable
    {
        private readonly List<VirtualInteractorAgent> _agents = new List<VirtualInteractorAgent>();
        /// <summary>
        /// A System.Timers timer raises Elapsed on a thread-pool thread, which is why OnRedraw
        /// forwards to the UI thread.
        /// </summary>
        private readonly Timer _redrawTimer = new Timer(200);
        /// <summary>
        /// Search-point dots mapped to the UTC time they were drawn, read to expire them after 100
        /// ms.
        /// </summary>
        private readonly Dictionary<Ellipse, DateTime> _drawnPoints = new Dictionary<Ellipse, DateTime>();
        private readonly User32Facade _user32;
        private readonly InteractorVisualizerViewModel _interactorVisualizerViewModel;
        private readonly Host _interactionHost;
        public InteractorsVisualizerWindow(User32Facade user32, IEyeTrackingScreenProvider screenManager, InteractorVisualizerViewModel interactorVisualizerViewModel,
            Host interactionHost)
            : base(screenManager, true, true)
        {
            InitializeComponent();
            _user32 = user32;
            _interactorVisualizerViewModel = interactorVisualizerViewModel;
            _interactionHost = interactionHost;
            _redrawTimer.Elapsed += OnRedraw;
        }

        public void Toggle()
        {
            // Visibility is read on the UI thread; the work is queued asynchronously, so the
            // caller does not wait.
            Execute.OnUIThreadAsync(() =>
        {
            if (Visibility == Visibility.Visible)
            {
                Disable();
            }
            else
            {
                Enable();
            }
        });
        }

        public void Dispose()
        {
            // Only the timer is released here; the view-model handler is detached by Disable.
            _redrawTimer.Dispose();
        }

        private void Enable()
        {
            Show();
            // Because Toggle picks Enable or Disable from the current visibility, subscribe and
            // unsubscribe alternate and handlers do not pile up.
            _interactorVisualizerViewModel.SearchPointAdded += OnSearchPointAdded;
            _redrawTimer.Start();
        }

        private void Disable()
        {
            _interactorVisualizerViewModel.SearchPointAdded -= OnSearchPointAdded;
            _redrawTimer.Stop();
            // Clearing before Hide keeps stale shapes from reappearing on the next Enable.
            Main.Children.Clear();
            Hide();
        }

        private void OnSearchPointAdded(object sender, Vector2 searchPoint)
        {
            // The event can come from any thread; Invoke blocks the sender until the dot is added.
            Dispatcher.Invoke(() =>
            {
                Point mappedPoint;
                Ellipse drawnPoint;
                try
                {
                    // PointFromScreen throws InvalidOperationException when the canvas has no
                    // presentation source, for example while hidden; the point is then logged and
                    // dropped.
                    mappedPoint = Main.PointFromScreen((Point)searchPoint);
                }
                catch (InvalidOperationException e)
                {
                    this.LogWarning(e.ToString());
                    return;
                }

                drawnPoint = DrawPoint((Vector2)mappedPoint);
                _drawnPoints.Add(drawnPoint, DateTime.UtcNow);
            });
        }

        private Ellipse DrawPoint(Vector2 point)
        {
            // The 4×4 dot has no offset margin, so its top-left corner sits on the point and it
            // extends down and to the right.
            Ellipse drawedPoint = new Ellipse
            {
                Stroke = new SolidColorBrush(Color.FromRgb(255, 150, 0)), // Orange
                Fill = new SolidColorBrush(Color.FromRgb(255, 150, 0)),
                Width = 4,
                Height = 4,
            };
            Canvas.SetTop(drawedPoint, point.Y);
            Canvas.SetLeft(drawedPoint, point.X);
            Main.Children.Add(drawedPoint);
            return drawedPoint;
        }

        void OnRedraw(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            Execute.OnUIThread(Eyex_OnRedraw);
        }

        private void Eyex_OnRedraw()
        {
            IntPtr foregroundWindow = _user32.GetForegroundWindow();
            uint processId;
            _user32.GetWindowThreadProcessId(foregroundWindow, out processId);
            IEnumerable<IInteractor> interactors = GetInteractors();

            // Expired keys are copied to a list so the dictionary is not changed while it is
            // enumerated; the same copy-first pattern guards the canvas removals below.
            var expiredPoints = _drawnPoints
                .Where(x => x.Value.IsUtcOlderThanMs(100))
                .Select(x => x.Key)
                .ToList();
            foreach (var expiredPoint in expiredPoints)
            {
                Main.Children.Remove(expiredPoint);
                _drawnPoints.Remove(expiredPoint);
            }

            foreach (var shape in Main.Children.OfType<System.Windows.Shapes.Rectangle>().ToList())
            {
                Main.Children.Remove(shape);
            }

            foreach (var textBlock in Main.Children.OfType<TextBlock>().ToList())
            {
                Main.Children.Remove(textBlock);
            }

            // Every ellipse is removed here, including search dots younger than 100 ms; their
            // dictionary entries go only once they age out above.
            foreach (var ellipse in Main.Children.OfType<Ellipse>().ToList())
            {
                Main.Children.Remove(ellipse);
            }

            List<Rectangle> rects = interactors.Select(i => i.GetBounds().ToRectangle()).ToList();
            // If any two interactor bounds intersect, only interactors in the foreground window or
            // one of its descendants are kept. WindowId is parsed as a decimal handle, the same
            // form IntPtr.ToString gives for the foreground comparison.
            if (rects.Any(a => rects.Any(b => b != a && b.IntersectsWith(a))))
            {
                interactors = interactors.Where(i => i.WindowId == foregroundWindow.ToString()
                    || IsChild(foregroundWindow, new IntPtr(int.Parse(i.WindowId))));
            }

            foreach (IInteractor interactor in interactors)
            {
                Rectangle bounds = interactor.GetBounds().ToRectangle();
                // Converts screen bounds to canvas coordinates one corner at a time.
                bounds = new Rectangle(
                    (Vector2)Main.PointFromScreen((Point)bounds.TopLeft),
                    (Vector2)Main.PointFromScreen((Point)bounds.BottomRight));

                List<IBehavior> behaviors = interactor.Behaviors.ToList();
                // Pannable wins over Activatable. Each distinct profile draws its own rectangle
                // and label, so an interactor with two profiles gets two overlaid rectangles whose
                // profile names share one position.
                if (behaviors.Any(x => x.BehaviorType == BehaviorType.Pannable))
                {
                    List<PanningProfile> profiles = behaviors
                        .Where(x => x.BehaviorType == BehaviorType.Pannable)
                        .OfType<PannableBehavior>()
                        .Select(x => x.Profile)
                        .ToList();

                    if (profiles.Any(x => x == PanningProfile.Horizontal))
                    {
                        DrawPannableInteractor(bounds, Colors.DeepPink, 3, interactor.Id, PanningProfile.Horizontal);
                    }

                    if (profiles.Any(x => x == PanningProfile.HorizontalFirstThenVertical))
                    {
                        DrawPannableInteractor(bounds, Colors.Blue, 3, interactor.Id, PanningProfile.HorizontalFirstThenVertical);
                    }

                    if (profiles.Any(x => x == PanningProfile.Vertical))
                    {
                        DrawPannableInteractor(bounds, Colors.Magenta, 3, interactor.Id, PanningProfile.Vertical);
                    }

                    if (profiles.Any(x => x == PanningProfile.VerticalFirstThenHorizontal))
                    {
                        DrawPannableInteractor(bounds, Colors.Cyan, 3, interactor.Id, PanningProfile.VerticalFirstThenHorizontal);
                    }

                    if (profiles.Any(x => x == PanningProfile.Radial))
                    {
                        DrawPannableInteractor(bounds, Colors.Lime, 3, interactor.Id, PanningProfile.Radial);
                    }

                    if (profiles.Any(x => x == PanningProfile.Reading))
                    {
                        DrawPannableInteractor(bounds, Colors.Orange, 3, interactor.Id, PanningProfile.Reading);
                    }
                }
                else if (behaviors.Any(x => x.BehaviorType == BehaviorType.Activatable))
                {
                    // Activatable interactors are labelled with their Z value instead of their Id.
                    DrawInteractor(bounds, Colors.Gold, 2, interactor.Z.ToString());
                }
                else
                {
                    DrawInteractor(bounds, Colors.Gray, 2, interactor.Id);
                }
            }

            AddHeavyFilteredGazePoint();
        }

        private void DrawInteractor(Rectangle bounds, Color interactorColor, int strokeThickness, string id)
        {
            DrawRect(bounds.Top, bounds.Left, bounds.Width, bounds.Height, interactorColor, strokeThickness);

            // The label has two lines: the id, then left, top, width and height in canvas units.
            var text = string.Join(Environment.NewLine, id, $"{bounds.Left} {bounds.Top} {bounds.Width} {bounds.Height}");
            DrawText(bounds.Top, bounds.Left + 3, interactorColor, text);
        }

        private void DrawPannableInteractor(Rectangle bounds, Color interactorColor, int strokeThickness, string id, PanningProfile profile)
        {
            DrawInteractor(bounds, interactorColor, strokeThickness, id);
            // The profile name goes 30 units below the top edge, under the two-line label.
            DrawText(bounds.Top + 30, bounds.Left + 3, interactorColor, profile.ToString());
        }

        private void AddHeavyFilteredGazePoint()
        {
            // The negative margin of half the size centres the 7×7 dot on the gaze point.
            var point = new Ellipse
            {
                Width = 7,
                Height = 7,
                Fill = Brushes.BlueViolet,
                Margin = new Thickness(-3.5)
            };
            // The gaze point is placed as is, without the screen-to-canvas mapping applied to
            // interactor bounds.
            Point heavyFilteredGazePoint = _interactorVisualizerViewModel.GetCurrentGazePoint();
            Canvas.SetLeft(point, heavyFilteredGazePoint.X);
            Canvas.SetTop(point, heavyFilteredGazePoint.Y);
            Main.Children.Add(point);
        }

        private void DrawText(double top, double left, Color foregroundColor, string text)
        {
            var textBlock = new TextBlock
            {
                Text = text,
                Foreground = new SolidColorBrush(foregroundColor),
                Opacity = 0.5,
            };
            Canvas.SetTop(textBlock, top);
            Canvas.SetLeft(textBlock, left);
            Main.Children.Add(textBlock);
        }

        private void DrawRect(double top, double left, double width, double height, Color color, int strokeThickness)
        {
            // Outline only, with no fill, at half opacity like the labels, so overlapping
            // interactors stay visible.
            var rect = new System.Windows.Shapes.Rectangle
            {
                Height = height,
                Width = width,
                Stroke = new SolidColorBrush(color),
                StrokeThickness = strokeThickness,
                Opacity = 0.5,
            };
            Canvas.SetTop(rect, top);
            Canvas.SetLeft(rect, left);
            Main.Children.Add(rect);
        }

        private IEnumerable<IInteractor> GetInteractors()
        {
            return new List<IInteractor>();
        }

        /// <summary>
        /// True when the window descends from the parent (its parent chain reaches it).
        /// </summary>
        private bool IsChild(IntPtr parent, IntPtr window)
        {
            // The walk starts at the window's parent, so a window is not its own child; it ends
            // with false when GetParent returns zero.
            for (var current = _user32.GetParent(window); current != IntPtr.Zero; current = _user32.GetParent(current))
            {
                if (current == parent)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
