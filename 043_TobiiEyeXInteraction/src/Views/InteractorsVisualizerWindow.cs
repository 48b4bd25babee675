/*
 * An overlay window that, while shown, draws on its Main canvas the bounds of interactors for the
 * foreground window's process, short-lived dots for search points and the current gaze point.
 * Toggle switches between Enable, which shows the window, subscribes to the view model's
 * SearchPointAdded event and starts a 200 ms timer, and Disable, which undoes those steps and
 * clears the canvas. Each tick runs OnRedraw on the dispatcher: it gets interactors from this
 * process's EyeX agent or from the accelerator's locator for another process, removes the old
 * shapes and redraws rectangles and labels colored by behavior. Search-point ellipses are kept in
 * _drawnPoints with their UTC draw time, so a redraw keeps them until they age past 100 ms.
 */
namespace Tobii.EyeX.Interaction.Views
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Timers;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using Caliburn.Micro;
    using Core;
    using Core.Views;
    using Common;
    using Common.Extensions;
    using Common.Interop;
    using Tobii.Tech.NETCommon.Interop;
    using Common.PropertyBag;
    using Framework;
    using Tobii.Tech.NETCommon.Mathematics;
    using Color = System.Windows.Media.Color;
    using Acceleration.Bootstrap;
    using Client.Foundation;
    using Acceleration.Configurable;
    using Rectangle = Tobii.Tech.NETCommon.Mathematics.Rectangle;
    using Vector2 = Tobii.Tech.NETCommon.Mathematics.Vector2;

    /// <summary>
    /// A visualizer showing active interactors
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public sealed partial class InteractorsVisualizerWindow : NotCloseableOverlayWindow, IDisposable
    {
        /// <summary>
        /// The provider is called on each use rather than once, so a tick sees whatever agent it
        /// returns then; a null agent yields no interactors for other processes.
        /// </summary>
        private readonly Func<AcceleratorAgent> _acceleratorProvider;
        /// <summary>
        /// Supplies the agent queried when the foreground window belongs to this process.
        /// </summary>
        private readonly Func<EyeXInteractionAgent> _txLocatorProvider;
        private readonly User32Facade _user32;
        private readonly InteractorVisualizerViewModel _interactorVisualizerViewModel;
        /// <summary>
        /// Elapsed is raised on a thread-pool thread because no SynchronizingObject is set, which
        /// is why OnRedraw marshals its work onto the dispatcher.
        /// </summary>
        private readonly System.Timers.Timer _redrawTimer = new System.Timers.Timer(200);

        /// <summary>
        /// Maps each search-point ellipse to the UTC time it was drawn. It is only touched inside
        /// Dispatcher.Invoke, which keeps it in step with the canvas children.
        /// </summary>
        private readonly Dictionary<Ellipse, DateTime> _drawnPoints = new Dictionary<Ellipse, DateTime>(); 
 
        /// <summary>
        /// Create a new window
        /// </summary>
        public InteractorsVisualizerWindow(
            Func<AcceleratorAgent> acceleratorProvider, 
            Func<EyeXInteractionAgent> txLocatorProvider, 
            User32Facade user32, 
            IEyeTrackingScreenProvider screenManager,
            InteractorVisualizerViewModel interactorVisualizerViewModel)
            : base(screenManager, dragConsumer: true, wiggleListener: true)
        {
            InitializeComponent();
            _acceleratorProvider = acceleratorProvider;
            _txLocatorProvider = txLocatorProvider;
            _user32 = user32;
            _interactorVisualizerViewModel = interactorVisualizerViewModel;
            // Subscribed once here; the handler only runs after Enable starts the timer.
            _redrawTimer.Elapsed += OnRedraw;
        }

        public void Toggle()
        {
            // Visibility is a dependency property, so it is read on the UI thread; anything other
            // than Visible, including Hidden or Collapsed, leads to Enable.
            Execute.OnUIThreadAsync(() =>
            {
                if (Visibility == Visibility.Visible)
                {
                    Disable();
                    return;
                }

                Enable();
            });
        }

        private void Enable()
        {
            Show();
            // Paired with the unsubscribe in Disable and Dispose, so dots are only drawn while the
            // overlay is on.
            _interactorVisualizerViewModel.SearchPointAdded += OnSearchPointAdded;
            _redrawTimer.Start();
        }

        private void Disable()
        {
            _interactorVisualizerViewModel.SearchPointAdded -= OnSearchPointAdded;
            _redrawTimer.Stop();
            // Clearing the canvas leaves the _drawnPoints entries in place; the next ticks after
            // re-enabling drop them once they age out.
            Main.Children.Clear();
            Hide();
        }

        private void OnSearchPointAdded(object sender, Vector2 searchPoint)
        {
            // Invoke blocks whoever raised the event until the dot has been drawn on the UI
            // thread.
            Dispatcher.Invoke(() =>
            {
                Point mappedScreenPoint;
                try
                {
                    // Converts screen coordinates to canvas coordinates; if that fails, the error
                    // is logged and no dot is drawn.
                    mappedScreenPoint = Main.PointFromScreen(searchPoint);
                }
                catch (InvalidOperationException ex)
                {
                    this.LogError(ex);
                    return;
                }

                var drawnPoint = DrawPoint(mappedScreenPoint);
                _drawnPoints.Add(drawnPoint, DateTime.UtcNow);
            });
        }

        private Ellipse DrawPoint(Vector2 point)
        {
            // A 4x4 orange dot whose top-left corner, not its center, is placed at the point,
            // unlike the gaze marker, which uses a negative margin to center itself.
            var ellipse = new Ellipse
            {
                Stroke = new SolidColorBrush(Color.FromRgb(255, 150, 0)),
                Fill = new SolidColorBrush(Color.FromRgb(255, 150, 0)),
                Width = 4,
                Height = 4
            };
            Canvas.SetTop(ellipse, point.Y);
            Canvas.SetLeft(ellipse, point.X);
            Main.Children.Add(ellipse);
            return ellipse;
        }

        private void OnRedraw(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            // Invoke returns once the async lambda reaches its first await, so the rest of the
            // redraw runs later on the dispatcher, and another tick can start before it finishes.
            Dispatcher.Invoke(async () =>
            {
                // Catching every exception means a failing tick is logged and the timer keeps
                // firing.
                try
                {
                var foregroundWindow = _user32.GetForegroundWindow();
                uint processId;
                _user32.GetWindowThreadProcessId(foregroundWindow, out processId);

                IEnumerable<IInteractor> interactors;
                // If this application owns the foreground window, its own agent is asked; for any
                // other process the accelerator's locator for that process ID is used.
                if (processId == System.Diagnostics.Process.GetCurrentProcess().Id)
                {
                    interactors = await (_txLocatorProvider()).GetInteractors();
                    this.LogInfo("Interactors found " + interactors.Count());
                }
                else
                {
                    interactors = GetInteractorsFromAccelerator(processId);
                }

                // The ToList snapshot is required because removing from the dictionary while
                // enumerating it would throw.
                foreach (
                    var ellipse in
                        _drawnPoints.Where(x => x.Value.IsUtcOlderThanMs(100))
                            .Select(x => x.Key)
                            .ToList())
                {
                    Main.Children.Remove(ellipse);
                    _drawnPoints.Remove(ellipse);
                }

                // Rectangles, labels and ellipses are rebuilt from scratch on every tick. Search-point
                // ellipses that are still tracked in the dictionary are kept until they age out.
                foreach (System.Windows.Shapes.Rectangle rectangle in Main.Children.OfType<System.Windows.Shapes.Rectangle>().ToList())
                {
                    Main.Children.Remove(rectangle);
                }

                foreach (TextBlock textBlock in Main.Children.OfType<TextBlock>().ToList())
                {
                    Main.Children.Remove(textBlock);
                }

                // Removes the previous gaze marker and any other untracked ellipse, while search
                // dots still in the dictionary stay.
                foreach (var ellipse in Main.Children.OfType<Ellipse>().Where(e => !_drawnPoints.ContainsKey(e)).ToList())
                {
                    Main.Children.Remove(ellipse);
                }

                // If any two interactor rectangles intersect, only the interactors whose WindowId
                // equals the foreground handle's string form are kept. For example, overlapping
                // interactors from two windows of the same process reduce to those of the front
                // window.
                var rects = interactors.Select(i => i.Bounds.ToRectangle()).ToList();
                if (rects.Any(
                    a =>
                        rects.Any(
                            b =>
                                b != a && b.IntersectsWith(a))))
                {
                    interactors = interactors.Where(i => i.WindowId == foregroundWindow.ToString());
                }

                foreach (var interactor in interactors)
                {
                    var rectangle = interactor.Bounds.ToRectangle();
                    // The screen corners are mapped into canvas coordinates before drawing.
                    // PointFromScreen throws InvalidOperationException when the visual is not
                    // connected to a presentation source; unlike OnSearchPointAdded, only the catch
                    // around the whole redraw logs it.
                    rectangle = new Rectangle(Main.PointFromScreen(rectangle.TopLeft),
                        Main.PointFromScreen(rectangle.BottomRight));

                    // Precedence: EyePanning wins, then PreciseGaze (gold, labelled with Z), else
                    // gray labelled with Id. For panning, each recognized profile draws its own
                    // rectangle and labels, so profiles "All" and "VerticalOnly" give blue and
                    // orange rectangles with labels stacked in the same spot; an unrecognized
                    // profile draws nothing.
                    var behaviors = interactor.Behaviors.ToList();
                    if (behaviors.Any(x => x.BehaviorType == BehaviorType.EyePanning))
                    {
                        var profiles = behaviors.Where(x => x.BehaviorType == BehaviorType.EyePanning)
                            .Select(x => x.Data.GetValueOrDefault<string>("Profile"))
                            .ToList();

                        if (profiles.Any(x => x == PanningProfile.Disabled.ToString()))
                        {
                            DrawPannableInteractor(rectangle, Colors.DeepPink, 3, interactor.Id, PanningProfile.Disabled);
                        }
                        if (profiles.Any(x => x == PanningProfile.All.ToString()))
                        {
                            DrawPannableInteractor(rectangle, Colors.Blue, 3, interactor.Id, PanningProfile.All);
                        }
                        if (profiles.Any(x => x == PanningProfile.HorizontalOnly.ToString()))
                        {
                            DrawPannableInteractor(rectangle, Colors.Magenta, 3, interactor.Id, PanningProfile.HorizontalOnly);
                        }
                        if (profiles.Any(x => x == PanningProfile.HorizontalZoomOutOnly.ToString()))
                        {
                            DrawPannableInteractor(rectangle, Colors.Cyan, 3, interactor.Id, PanningProfile.HorizontalZoomOutOnly);
                        }
                        if (profiles.Any(x => x == PanningProfile.HorizontalZoomingOnly.ToString()))
                        {
                            DrawPannableInteractor(rectangle, Colors.Lime, 3, interactor.Id, PanningProfile.HorizontalZoomingOnly);
                        }
                        if (profiles.Any(x => x == PanningProfile.VerticalOnly.ToString()))
                        {
                            DrawPannableInteractor(rectangle, Colors.Orange, 3, interactor.Id, PanningProfile.VerticalOnly);
                        }
                    }
                    else if (behaviors.Any(x => x.BehaviorType == BehaviorType.PreciseGaze))
                    {
                        DrawInteractor(rectangle, Colors.Gold, 2, interactor.Z.ToString());
                    }
                    else
                    {
                        DrawInteractor(rectangle, Colors.Gray, 2, interactor.Id);
                    }
                }

                AddHeavyFilteredGazePoint();
                }
                catch (Exception ex)
                {
                    this.LogError(ex);
                }
            });
        }

        /// <summary>
        /// The label sits at the top edge, 3 px in from the left.
        /// </summary>
        private void DrawInteractor(Rectangle bounds, Color interactorColor, int strokeThickness, string id)
        {
            DrawRect(bounds.Top, bounds.Left, bounds.Width, bounds.Height, interactorColor, strokeThickness);
            DrawText(bounds.Top, bounds.Left + 3, interactorColor, id);
        }

        private void DrawPannableInteractor(
            Rectangle bounds,
            Color interactorColor,
            int strokeThickness,
            string id,
            PanningProfile profile)
        {
            DrawInteractor(bounds, interactorColor, strokeThickness, id);
            // The profile name goes one line, 20 px, below the id label.
            DrawText(bounds.Top + 20, bounds.Left + 3, interactorColor, profile.ToString());
        }

        /// <summary>
        /// A 7x7 blue-violet marker whose -3.5 margin centers it on the gaze point. The point is
        /// placed as the view model returns it, with no PointFromScreen mapping.
        /// </summary>
        private void AddHeavyFilteredGazePoint()
        {
            var ellipse = new Ellipse
            {
                Width = 7,
                Height = 7,
                Fill = Brushes.BlueViolet,
                Margin = new Thickness(-3.5)
            };

            var currentGazePoint = _interactorVisualizerViewModel.GetCurrentGazePoint();
            Canvas.SetLeft(ellipse, currentGazePoint.X);
            Canvas.SetTop(ellipse, currentGazePoint.Y);
            Main.Children.Add(ellipse);
        }

        private void DrawText(double top, double left, Color foregroundColor, string id)
        {
            TextBlock text = new TextBlock
            {
                Text = id, 
                Foreground = new SolidColorBrush(foregroundColor), 
                Opacity = 0.5
            };
            Canvas.SetTop(text, top);
            Canvas.SetLeft(text, left);
            Main.Children.Add(text);
        }

        /// <summary>
        /// Returns an empty list when there is no accelerator agent or when the locator is neither
        /// of the two known types. The process ID is formatted with the invariant culture to form
        /// the lookup key.
        /// </summary>
        private IEnumerable<IInteractor> GetInteractorsFromAccelerator(uint processId)
        {
            var acceleratorAgent = _acceleratorProvider();
            if (acceleratorAgent == null)
            {
                return new List<IInteractor>();
            }

            var interactorLocator = acceleratorAgent.GetLocatorForProcess(processId.ToString(System.Globalization.CultureInfo.InvariantCulture));

            // Repository-backed locators expose their interactors directly; configurable ones
            // return their cached list.
            if (interactorLocator is InteractorRepositoryBase)
            {
                var repo = interactorLocator as InteractorRepositoryBase;
                return repo.Interactors;
            }
            if (interactorLocator is ConfigurableInteractorLocator)
            {
                var repo = interactorLocator as ConfigurableInteractorLocator;
                return repo.ListAllCachedInteractors();
            }
            return new List<IInteractor>();
        }

        private void DrawRect(double top, double left, double width, double height, Color color, int strokeThickness)
        {
            // Stroke only with no fill, at half opacity, so the content underneath stays visible.
            System.Windows.Shapes.Rectangle rectangle = new System.Windows.Shapes.Rectangle
            {
                Height = height, 
                Width = width, 
                Stroke = new SolidColorBrush(color), 
                StrokeThickness = strokeThickness,
                Opacity = 0.5
            };
            Canvas.SetTop(rectangle, top);
            Canvas.SetLeft(rectangle, left);
            Main.Children.Add(rectangle);
        }

        /// <summary>
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
            // The timer and the search-point subscription are both released here.
            _interactorVisualizerViewModel.SearchPointAdded -= OnSearchPointAdded;
            // Dispose stops further ticks but does not hide the window or clear the canvas.
            _redrawTimer.Dispose();
        }
    }
}
