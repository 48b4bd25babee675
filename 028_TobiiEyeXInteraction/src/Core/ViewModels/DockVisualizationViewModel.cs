/*
 * Shows a small docking indicator window at an edge or corner of the eye-tracked screen and lets
 * callers move it. The first ShowIn shows the window through the window manager. Each ShowIn then
 * sizes the window from the fixed diameter, sets its margins and pixel position for the region,
 * and awaits a fade-in. UpdateX and UpdateY then shift the window by the radius. Close fades it
 * out on the dispatcher and clears the stored region.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Caliburn.Micro;
using Mathematics = Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Displays;
using Tobii.EyeX.Interaction.TemporaryCommon;

namespace Tobii.EyeX.Interaction.Core.ViewModels
{
    public class DockVisualizationViewModel : WindowViewModelBase, IDockVisualizer
    {
        public int Diameter => 140;
        /// <summary>
        /// Half of Diameter, so 70. It is computed once in the constructor and serves as the short
        /// side of the window and as the offset used for centering on an edge.
        /// </summary>
        private readonly int _radius;

        private readonly IEyeTrackingScreenProvider _eyeTrackingScreenProvider;
        private readonly IWindowManager _windowManager;
        private readonly Dispatcher _dispatcher;

        private int _width;
        private int _height;
        private Thickness _margins;
        private bool _initialized;
        public int Width
        {
            get { return _width; }
            set
            {
                if (value == _width) return;
                _width = value;
                NotifyOfPropertyChange();
            }
        }

        public int Height
        {
            get { return _height; }
            set
            {
                if (value == _height) return;
                _height = value;
                NotifyOfPropertyChange();
            }
        }
        public Thickness Margins
        {
            get { return _margins; }
            set
            {
                if (value.Equals(_margins)) return;
                _margins = value;
                NotifyOfPropertyChange();
            }
        }
        public DockVisualizationViewModel(IEyeTrackingScreenProvider eyeTrackingScreenProvider, IWindowManager windowManager, Dispatcher dispatcher)
        {
            _eyeTrackingScreenProvider = eyeTrackingScreenProvider;
            _windowManager = windowManager;
            _dispatcher = dispatcher;

            _radius = Diameter / 2;
        }

        
        private void Init()
        {
            _windowManager.ShowWindow(this);
            _initialized = true;
        }

        /// <summary>
        /// The last region shown. A repeated ShowIn for the same region returns before any layout
        /// or fade, and Close resets it to None so the next ShowIn runs in full.
        /// </summary>
        private DockRegion _currentRegion;

        public async Task ShowIn(DockRegion dockRegion)
        {
            if (_currentRegion == dockRegion)
            {
                return;
            }
            _currentRegion = dockRegion;
            if (!_initialized)
            {
                Init();
            }

            var bounds = _eyeTrackingScreenProvider.TrackedScreen().DeviceBounds;


            // Every region starts as a 70 by 70 window. Edge regions then stretch one side to the
            // full diameter, so Left and Right become 70 wide by 140 tall and Top becomes 140 wide
            // by 70 tall.
            Width = _radius;
            Height = _radius;
            
            switch (dockRegion)
            {
                case DockRegion.Left:
                    Height = Diameter;
                    Margins = new Thickness(-Diameter, 0, 0, 0);
                    // y is the screen's vertical middle minus the radius, which centers the
                    // 140-tall window on the left edge; for example, Top 0 and Height 1080 give y
                    // = 470.
                    SetPositionFromScreenCoordinate(new Mathematics.Vector2(bounds.Left, bounds.Top + bounds.Height / 2 - _radius));
                    break;
                case DockRegion.Top:
                    Width = Diameter;
                    Margins = new Thickness(0, -Diameter, 0, 0);
                    SetPositionFromScreenCoordinate(new Mathematics.Vector2(bounds.Left + bounds.Width / 2 - _radius, bounds.Top));
                    break;
                case DockRegion.Right:
                    Height = Diameter;
                    Margins = new Thickness(_radius / 4, 0, 0, 0);
                    // _width is still 70 here, so x = Right - 70 puts the window flush against the
                    // right edge.
                    SetPositionFromScreenCoordinate(new Mathematics.Vector2(bounds.Right - _width, bounds.Top + bounds.Height / 2 - _radius));
                    break;
                case DockRegion.TopLeft:
                    Margins = new Thickness(-_width, -_height, 0, 0);
                    SetPositionFromScreenCoordinate(new Mathematics.Vector2(bounds.Left, bounds.Top));
                    break;
                case DockRegion.TopRight:
                    Margins = new Thickness(0, -_height, 0, 0);
                    SetPositionFromScreenCoordinate(new Mathematics.Vector2(bounds.Right - _width, bounds.Top));
                    break;
                case DockRegion.BottomRight:
                    Margins = new Thickness(0, 0, 0, 0);
                    // Bottom corners subtract Height so the window ends at the bottom edge; for
                    // example, Bottom 1080 gives y = 1010.
                    SetPositionFromScreenCoordinate(new Mathematics.Vector2(bounds.Right - _width, bounds.Bottom - Height));
                    break;
                case DockRegion.BottomLeft:
                    Margins = new Thickness(-_width, 0, 0, 0);
                    SetPositionFromScreenCoordinate(new Mathematics.Vector2(bounds.Left, bounds.Bottom - Height));
                    break;
                // A region not listed above, such as None while another region is current, throws
                // after _currentRegion has been updated and Init has run.
                default: throw  new System.ArgumentOutOfRangeException(nameof(dockRegion), dockRegion, null);
            }

            await FadeShow();
        }

        public void UpdateX(double x)
        {
            // Shifts the window left by the radius; for example, x = 500 sets its left to 430.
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

            // Invoke with an async lambda returns the lambda's Task, so awaiting it waits for the
            // fade-out and the region reset, not just for the call to run.
            await _dispatcher.Invoke(async () =>
            {
                await FadeHide();
                _currentRegion = DockRegion.None;
            });
        }
    }
}
