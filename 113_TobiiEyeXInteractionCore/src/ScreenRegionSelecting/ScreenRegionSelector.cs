/*
 * Shows a full-screen overlay in which the user picks one of several screen regions, and returns
 * the choice as a task. SelectAsync creates a TaskCompletionSource and listens for the view
 * model's activation event; the first activation removes that listener, hides the window and
 * completes the task. Highlight changes are forwarded from the view model through this class's own
 * event while the window is shown, and Close stops forwarding them. All window access goes through
 * the dispatcher.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Threading;
using Caliburn.Micro;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Interaction.Core.ScreenRegionSelecting.ViewModels;

namespace Tobii.EyeX.Interaction.Core.ScreenRegionSelecting
{
    public class ScreenRegionSelector
    {
        private readonly IWindowManager _windowManager;
        private readonly ScreenRegionSelectorViewModel _screenRegionSelectorViewModel;
        private readonly Dispatcher _dispatcher;
        private readonly IHighlightDisplay _highlightDisplay;
        private readonly IEyeTrackingScreenProvider _eyeTrackingScreenProvider;

        /// <summary>
        /// Replaced on every SelectAsync call; completed at most once, by
        /// OnScreenScreenRegionActivated.
        /// </summary>
        private TaskCompletionSource<ScreenRegion> _currentTask;

        /// <summary>
        /// Initialised with an empty delegate so raising it needs no null check.
        /// </summary>
        public event EventHandler<ScreenRegionHighlightChangedEventArgs> ScreenRegionHighlightChanged = delegate { };

        public ScreenRegionSelector(IWindowManager windowManager, ScreenRegionSelectorViewModel screenRegionSelectorViewModel, Dispatcher dispatcher, IHighlightDisplay highlightDisplay, IEyeTrackingScreenProvider eyeTrackingScreenProvider)
        {
            _windowManager = windowManager;
            _screenRegionSelectorViewModel = screenRegionSelectorViewModel;
            _dispatcher = dispatcher;
            _highlightDisplay = highlightDisplay;
            _eyeTrackingScreenProvider = eyeTrackingScreenProvider;
        }

        public Task<ScreenRegion> SelectAsync()
        {
            _currentTask = new TaskCompletionSource<ScreenRegion>();

            // Removing before adding keeps a single subscription when SelectAsync is called again
            // before any region is activated.
            _screenRegionSelectorViewModel.ScreenRegionActivated -= OnScreenScreenRegionActivated;
            _screenRegionSelectorViewModel.ScreenRegionActivated += OnScreenScreenRegionActivated;
            ShowWindow();
            
            return _currentTask.Task;
        }

        /// <summary>
        /// Shows the overlay without a pending task, so activations complete nothing unless a
        /// SelectAsync call is still waiting.
        /// </summary>
        public void Open()
        {
            ShowWindow();
        }

        public void Close()
        {
            // Highlights are cleared straight away, while the hide itself is queued on the
            // dispatcher and may run after Close returns.
            _highlightDisplay.ClearAllHighlights();
            _dispatcher.InvokeAsync(() =>
            {
                var window = _screenRegionSelectorViewModel.GetView() as System.Windows.Window;

                // If the view is not a Window, for example when it was never shown, the highlight
                // handler also stays subscribed.
                if (window == null)
                    return;

                window.Hide();
                _screenRegionSelectorViewModel.ScreenRegionHighlightChanged -= OnScreenRegionHighlightChanged;
            });
        }

        public IntPtr SetOverlayToForegroundWindow()
        {
            IntPtr handle = IntPtr.Zero;
            // Invoke runs synchronously, so the handle has been assigned before it is returned.
            _dispatcher.Invoke(() => handle = ((System.Windows.Window)_screenRegionSelectorViewModel.GetView()).GetHandle());
            return handle;
        }

        private void ShowWindow()
        {
            dynamic settings = new System.Dynamic.ExpandoObject();
            settings.ShowInTaskbar = false;
            settings.Name = "EyeCornersWindow";
            settings.Title = "EyeCornersWindow";
            settings.IsHitTestVisible = true;
            // The window reaches 400 pixels, converted to device-independent units, past each
            // edge. If XPixelToDiu(400) returned 400 on a 1920 by 1080 DIU screen, Left and Top
            // would be -400, MinWidth 2720 and MinHeight 1880.
            settings.Left = -(_eyeTrackingScreenProvider.TrackedScreen.XPixelToDiu(400));
            settings.Top = -(_eyeTrackingScreenProvider.TrackedScreen.XPixelToDiu(400));
            settings.MinHeight = _eyeTrackingScreenProvider.TrackedScreen.GetDiuScreenHeight() + _eyeTrackingScreenProvider.TrackedScreen.XPixelToDiu(400 * 2);
            settings.MinWidth = _eyeTrackingScreenProvider.TrackedScreen.GetDiuScreenWidth() + _eyeTrackingScreenProvider.TrackedScreen.XPixelToDiu(400 * 2);

            _dispatcher.Invoke(() =>
            {
                // Subscribed on each show and removed in Close.
                _screenRegionSelectorViewModel.ScreenRegionHighlightChanged += OnScreenRegionHighlightChanged;
                _windowManager.ShowWindow(_screenRegionSelectorViewModel, null, settings);
            });
        }

        private void OnScreenRegionHighlightChanged(object sender, ScreenRegionHighlightChangedEventArgs e)
        {
            ScreenRegionHighlightChanged(sender, e);
        }

        public ScreenRegion GetSelected()
        {
            // Null when no region has focus or the interactor repository does not exist yet.
            return _screenRegionSelectorViewModel.GetSelected()?.ScreenRegion;
        }

        private void OnScreenScreenRegionActivated(object sender, ScreenRegion e)
        {
            // Unsubscribing first means later activations cannot call SetResult again on a task
            // that is already completed.
            _screenRegionSelectorViewModel.ScreenRegionActivated -= OnScreenScreenRegionActivated;
            _dispatcher.InvokeAsync(() =>
            {
                ((System.Windows.Window)(_screenRegionSelectorViewModel.GetView())).Hide();
            });
            // Runs on the calling thread without waiting for the queued hide. The value can be
            // null when the interactor was null.
            _currentTask.SetResult(e);
        }
    }
}
