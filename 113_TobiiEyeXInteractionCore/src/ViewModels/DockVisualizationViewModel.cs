/*
 * Places a small overlay window against an edge or corner of the eye-tracked screen and fades it
 * in, and lets callers move it so that a given point becomes the centre of a circle 140 wide.
 * ShowIn ignores a repeat call for the region already shown. Close fades the window out and resets
 * the region to None, so the next ShowIn runs again. The window is created through the window
 * manager on the first ShowIn, and the base class then reaches it for positioning and fading.
 * Width, Height and Margins raise change notifications only when their value actually changes.
 */
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.Tech.NETCommon.Mathematics;
using Rectangle = Tobii.Tech.NETCommon.Mathematics.Rectangle;

namespace Tobii.EyeX.Interaction.Core.ViewModels
{
    public class DockVisualizationViewModel : WindowViewModelBase, IDockVisualizer
    {
        public int Diameter => 140;
        /// <summary>
        /// Half of Diameter, so 70, set once in the constructor. It is the default width and height
        /// of the window and the offset used to centre positions.
        /// </summary>
        private readonly int _radius;
        private readonly IEyeTrackingScreenProvider _eyeTrackingScreenProvider;
        private readonly IWindowManager _windowManager;
        private readonly System.Windows.Threading.Dispatcher _dispatcher;
        private int _width;
        private int _height;
        private Thickness _margins;
        private bool _initialized;
        private DockRegion _currentRegion;

        public DockVisualizationViewModel(
            IEyeTrackingScreenProvider eyeTrackingScreenProvider,
            IWindowManager windowManager,
            System.Windows.Threading.Dispatcher dispatcher)
        {
            _eyeTrackingScreenProvider = eyeTrackingScreenProvider;
            _windowManager = windowManager;
            _dispatcher = dispatcher;

            _radius = Diameter/2;
        }

        /// <summary>
        /// The sizes of the window is depending on the diameter.
        /// </summary>
        public async Task ShowIn(DockRegion dockRegion)
        {
            // Asking for the same region again returns before any layout work, so the window is
            // neither moved nor faded in again until Close resets the region.
            if (_currentRegion != dockRegion)
            {
                _currentRegion = dockRegion;
            }
            else
            {
                return; // already shown
            }

            // The window must exist before the positioning calls below, because the base class
            // finds it through the attached view.
            if (!_initialized)
                Init();

            var screen = _eyeTrackingScreenProvider.TrackedScreen().DeviceBounds;

            // Both sides start at the radius. Edge regions widen one side to the full diameter,
            // while corner regions stay 70 by 70.
            Width = _radius;
            Height = _radius;

            // For Left on a screen with Top 0 and Height 1080, the window is 70 wide and 140 tall
            // with a left margin of -140, and its top is 0 + 540 - 70 = 470, which centres it
            // vertically. Any value not listed here throws, after _currentRegion has already been
            // updated.
            switch (dockRegion)
            {
                case DockRegion.Left:
                    Height = Diameter;
                    Margins = new Thickness(-Diameter, 0, 0, 0);
                    SetPositionFromScreenCoordinate(new Vector2(
                        screen.Left,
                        screen.Top + screen.Height / 2.0 - _radius));
                    break;
                case DockRegion.Top:
                    Width = Diameter;
                    Margins = new Thickness(0, -Diameter, 0, 0);
                    SetPositionFromScreenCoordinate(new Vector2(
                        screen.Left + screen.Width / 2.0 - _radius,
                        screen.Top));
                    break;
                case DockRegion.Right:
                    Height = Diameter;
                    // Right reads _width, which is already 70 from the assignment above, so the
                    // window sits flush against screen.Right.
                    Margins = new Thickness(_radius / 4, 0, 0, 0);
                    SetPositionFromScreenCoordinate(new Vector2(
                        screen.Right - _width,
                        screen.Top + screen.Height / 2.0 - _radius));
                    break;
                case DockRegion.TopLeft:
                    Margins = new Thickness(-_width, -_height, 0, 0);
                    SetPositionFromScreenCoordinate(new Vector2(
                        screen.Left,
                        screen.Top));
                    break;
                case DockRegion.TopRight:
                    Margins = new Thickness(0, -_height, 0, 0);
                    SetPositionFromScreenCoordinate(new Vector2(
                        screen.Right - _width,
                        screen.Top));
                    break;
                case DockRegion.BottomRight:
                    Margins = new Thickness(0, 0, 0, 0);
                    SetPositionFromScreenCoordinate(new Vector2(
                        screen.Right - _width,
                        screen.Bottom - Height));
                    break;
                case DockRegion.BottomLeft:
                    Margins = new Thickness(-_width, 0, 0, 0);
                    SetPositionFromScreenCoordinate(new Vector2(
                        screen.Left,
                        screen.Bottom - Height));
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException("dockRegion", dockRegion, null);
            }

            await FadeShow();
        }

        public void UpdateX(double x)
        {
            // Subtracting the radius makes x the centre of the circle: x = 500 puts the left edge
            // at 430.
            Window.SetLeft(x - _radius);
        }

        public void UpdateY(double y)
        {
            Window.SetTop(y - _radius);
        }

        public async Task Close()
        {
            if (Window == null)
                return;

            // Invoke returns the Task of the async lambda and that Task is awaited, so the region
            // resets to None only after the fade-out has completed.
            await _dispatcher.Invoke(async () =>
            {
                await FadeHide();
                _currentRegion = DockRegion.None;
            });
        }

        public int Width
        {
            get { return _width; }
            set
            {
                if (value == _width)
                    return;
                _width = value;
                NotifyOfPropertyChange("Width");
            }
        }

        public int Height
        {
            get { return _height; }
            set
            {
                if (value == _height)
                    return;
                _height = value;
                NotifyOfPropertyChange("Height");
            }
        }

        public Thickness Margins
        {
            get { return _margins; }
            set
            {
                if (value.Equals(_margins))
                    return;
                _margins = value;
                NotifyOfPropertyChange("Margins");
            }
        }

        private void Init()
        {
            _windowManager.ShowWindow(this, null, null);
            _initialized = true;
        }
    }
}
