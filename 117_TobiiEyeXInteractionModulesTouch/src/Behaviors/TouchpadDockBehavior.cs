using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Tobii.Tech.NETCommon.Input;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Automation;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Interop;
using Tobii.Tech.NETCommon.Interop;
using Tobii.EyeX.Common.Utils;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.EyeX.Interaction.Core.Gaze;
using Tobii.EyeX.Interaction.Core.Input;
using Tobii.EyeX.Interaction.Core.ViewModels;
using Tobii.EyeX.Interaction.Foundation.Filters;

namespace Tobii.EyeX.Interaction.Modules.TouchPad.Behaviors
{
    /// <summary>
    /// During a title-bar drag, follows smoothed gaze and moves the cursor to a screen corner or
    /// edge, so that the window is dropped there.
    /// </summary>
    public class TouchpadDockBehavior : RunnableBase
    {
        private readonly IGazeManager _gazeManager;
        private readonly IDockVisualizer _dockVisualizer;
        private readonly TouchDragStateManager _touchDragStateManager;
        private readonly IInputRequests _inputRequests;
        private readonly User32Facade _user32;
        private readonly IEyeTrackingScreenProvider _eyeTrackingScreenProvider;
        private readonly Dispatcher _dispatcher;
        private readonly ExponentialSmoothingFilter _smoothingFilter;
        private int _snapThresholdPx;
        private CancellationTokenSource _dragCancellationSource;
        private IDisposable _gazePointSubscription;
        private Vector2 ? _dockTarget;

        public TouchpadDockBehavior(User32Facade user32,
            IEyeTrackingScreenProvider eyeTrackingScreenProvider, Dispatcher dispatcher, IGazeManager gazeManager, IDockVisualizer dockVisualizer, TouchDragStateManager touchDragStateManager, IInputRequests inputRequests)
        {
            _gazeManager = gazeManager;
            _dockVisualizer = dockVisualizer;
            _touchDragStateManager = touchDragStateManager;
            _inputRequests = inputRequests;
            _user32 = user32;
            _eyeTrackingScreenProvider = eyeTrackingScreenProvider;
            _dispatcher = dispatcher;
            // Alpha 0.1 damps gaze jitter strongly, so the highlighted region does not flicker
            // between neighbours.
            _smoothingFilter = new ExponentialSmoothingFilter(new ConstantAlphaAlgorithm(0.1));
        }

        protected override Task OnRun()
        {
            _touchDragStateManager.DragStarted += OnDragStarted;
            _touchDragStateManager.DragEnding += OnDragEnding;
            _eyeTrackingScreenProvider.TrackedScreenBoundsChanged += OnTrackedScreenBoundsChanged;
            // At start the threshold is 20% of the screen height, 216 px on a 1080-pixel screen;
            // it is recomputed the same way after a bounds change.
            _snapThresholdPx = (int) (_eyeTrackingScreenProvider.TrackedScreen.DeviceBounds.Height * 0.2);
            return Task.CompletedTask;
        }

        protected override Task OnHalt()
        {
            _touchDragStateManager.DragEnding -= OnDragEnding;
            _touchDragStateManager.DragStarted -= OnDragStarted;
            _eyeTrackingScreenProvider.TrackedScreenBoundsChanged -= OnTrackedScreenBoundsChanged;
            _dragCancellationSource?.Cancel();
            DisposableHelper.DisposeSafe(ref _gazePointSubscription);
            if (_dockTarget != null)
            {
                _dockTarget = null;
                _dockVisualizer.Close();
            }
            return Task.CompletedTask;
        }

        private async void OnDragStarted(object sender, EventArgs e)
        {
            _dragCancellationSource = new CancellationTokenSource();
            var windowHandle = await GetWindowWithTitleBar();

            // The window lookup runs on another thread, and the drag may have ended before it
            // returns; subscribing then would leave a subscription nothing disposes.
            if (_dragCancellationSource.IsCancellationRequested)
            {
                return;
            }

            // Docking applies only to drags that started on a title bar.
            if (windowHandle == IntPtr.Zero)
            {
                return;
            }

            _gazePointSubscription = _gazeManager.SubscribeToLightlyFiltered(OnGazeData);
            var gaze = _gazeManager.GetSuggestedFixationPoint();
            _smoothingFilter.Restart(gaze);
        }

        private void OnGazeData(StreamData<GazePointData> obj)
        {
            _smoothingFilter.AddUnfilteredGazePoint(obj.Data.Timestamp, new Vector2(obj.Data.X, obj.Data.Y));
            
            // The gaze stream delivers off the UI thread, while the visualiser needs the
            // dispatcher. Invoke blocks the gaze thread until the call has run.
            _dispatcher.Invoke(() => ShowSnapPoint(_smoothingFilter.Current));
        }

        private void ShowSnapPoint(Vector2 gazePoint)
        {
            var screenBounds = _eyeTrackingScreenProvider.TrackedScreen.DeviceBounds.ToNewRectangle();
            
            // Corners are checked before edges, so near a corner the corner region wins. There is
            // no bottom edge region.
            if (Vector2.Distance(screenBounds.TopLeft, gazePoint) < _snapThresholdPx)
            {
                ShowDockRegion(screenBounds.TopLeft, DockRegion.DockTopLeft);
            }
            else if (Vector2.Distance(screenBounds.TopRight, gazePoint) < _snapThresholdPx)
            {
                // Width - 1 keeps the point on the last pixel of the screen and not one past it.
                ShowDockRegion(new Vector2(screenBounds.X + screenBounds.Width - 1, screenBounds.Top), DockRegion.DockTopRight);
            }
            else if (Vector2.Distance(screenBounds.BottomLeft, gazePoint) < _snapThresholdPx)
            {
                ShowDockRegion(screenBounds.BottomLeft, DockRegion.DockBottomLeft);
            }
            else if (Vector2.Distance(screenBounds.BottomRight, gazePoint) < _snapThresholdPx)
            {
                ShowDockRegion(new Vector2(screenBounds.X + screenBounds.Width - 1, screenBounds.Bottom), DockRegion.DockBottomRight);
            }
            else if (Math.Abs(gazePoint.X - screenBounds.Left) < _snapThresholdPx)
            {
                ShowDockRegion(new Vector2(screenBounds.Left, gazePoint.Y), DockRegion.DockLeft);
            }
            else if (Math.Abs(screenBounds.Right - gazePoint.X) < _snapThresholdPx)
            {
                ShowDockRegion(new Vector2(screenBounds.Right, gazePoint.Y), DockRegion.DockRight);
            }
            else if (Math.Abs(gazePoint.Y - screenBounds.Top) < _snapThresholdPx)
            {
              ShowDockRegion(new Vector2(gazePoint.X, screenBounds.Top), DockRegion.DockTop);
            }
            else if(_dockTarget != null)
            {
                _dockTarget = null;
                _dockVisualizer.Close();
            }
        }

        private void ShowDockRegion(Vector2 snapPoint, DockRegion dockRegion)
        {
            // Skips re-showing when the target has not changed, which would otherwise happen on
            // every gaze sample.
            if (_dockTarget == snapPoint ) return;
            _dockTarget = snapPoint;
            _dockVisualizer.ShowIn(dockRegion);
        }

        private void OnDragEnding(object sender, EventArgs e)
        {
            // _dragCancellationSource is created only in OnDragStarted, so DragEnding is expected
            // only after DragStarted.
            _dragCancellationSource.Cancel();
            DisposableHelper.DisposeSafe(ref _gazePointSubscription);

            if (_dockTarget != null)
            {
                if (_inputRequests.IsMouseButtonDown(Tobii.Common.Input.MouseButton.Left))
                {
                    // Lifting the button, moving the cursor and pressing again makes the drag
                    // continue from the dock target instead of jumping the window while the button
                    // is still held.
                    InputHelper.MouseButtonAction(System.Windows.Input.MouseButton.Left, InputHelper.MouseAction.Up);
                    MouseCursorUtils.SetCursorPosition(
                        new Point((int) _dockTarget.Value.X, (int) _dockTarget.Value.Y));
                    InputHelper.MouseButtonAction(System.Windows.Input.MouseButton.Left, InputHelper.MouseAction.Down);
                }
               else
                {
                    MouseCursorUtils.SetCursorPosition(new Point((int) _dockTarget.Value.X, (int) _dockTarget.Value.Y));
                }
                _dockTarget = null;
                _dockVisualizer.Close();
            }
        }

        private Task<IntPtr> GetWindowWithTitleBar()
        {
            // UI Automation hit-testing can block, so it runs on a thread-pool thread. A COM
            // failure is treated as "no title bar".
            return Task.Run(() =>
            {
                try
                {
                    var point = MouseCursorUtils.GetCursorPosition();
                    var element = AutomationElementWrapper.FromPoint(point);

                    if (object.Equals(ControlType.TitleBar, element.Current.ControlType))
                    {
                        return GetWindowHandleFrom(point);
                    }
                }
                catch (COMException)
                {
                    return IntPtr.Zero;
                }

                return IntPtr.Zero;
            });
        }

        private IntPtr GetWindowHandleFrom(Win32Point point)
        {
            // Value 2 is GA_ROOT, which returns the top-level window that contains the child under
            // the point.
            const uint rootAncestor = 2;

            var window = _user32.WindowFromPoint(point);
            var ancestor = _user32.GetAncestor(window, rootAncestor);

            if (ancestor != IntPtr.Zero)
            {
                window = ancestor;
            }

            return window;
        }

        private void OnTrackedScreenBoundsChanged(object sender, ScreenBoundsChangedEventArgs e)
        {
            _snapThresholdPx = (int) (_eyeTrackingScreenProvider.TrackedScreen.DeviceBounds.Height * 0.2);
        }
    }
}
