/*
 * Shows an overlay window over the tracked screen and turns the user's activation of a screen
 * region into an awaitable result. SelectAsync creates or reuses a TaskCompletionSource,
 * subscribes to the view model's activation event and shows the window. The activation handler
 * then detaches itself, hides the window and completes the task. While the window is shown,
 * highlight changes from the view model are re-raised on this object. Window work goes through the
 * dispatcher: synchronously for showing and reading the handle, asynchronously for hiding.
 */
using System;
using System.Dynamic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Caliburn.Micro;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.ViewModels;
using Tobii.EyeX.Interaction.Foundation.ScreenRegionSelecting.ViewModels;
using Tobii.EyeX.Interaction.TemporaryCommon;

namespace Tobii.EyeX.Interaction.Foundation.ScreenRegionSelecting
{
    public class ScreenRegionSelector
    {
        private readonly IWindowManager _windowManager;
        private readonly ScreenRegionSelectorViewModel _screenRegionSelectorViewModel;
        private readonly Dispatcher _dispatcher;
        private readonly IHighlightDisplay _highlightDisplay;
        private readonly IEyeTrackingScreenProvider _eyeTrackingScreenProvider;
        /// <summary>
        /// Shared by SelectAsync and the activation handler, and replaced only once the previous
        /// task has completed.
        /// </summary>
        private TaskCompletionSource<ScreenRegion> _currentTask;
        /// <summary>
        /// Starts with an empty delegate so it can be raised without a null check.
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

        /// <summary>
        /// A call made while an earlier selection is still pending shares that selection's task.
        /// The activation handler is subscribed at most once.
        /// </summary>
        public Task<ScreenRegion> SelectAsync()
        {
            if (_currentTask == null || _currentTask.Task.IsCompleted)
            {
                _currentTask = new TaskCompletionSource<ScreenRegion>();
            }
            _screenRegionSelectorViewModel.ScreenRegionActivated -= OnScreenScreenRegionActivated;
            _screenRegionSelectorViewModel.ScreenRegionActivated += OnScreenScreenRegionActivated;
            ShowWindow();
            return _currentTask.Task;
        }

        /// <summary>
        /// Shows the window without subscribing to activation, so no result is produced unless a
        /// SelectAsync call is still pending.
        /// </summary>
        public void Open()
        {
            ShowWindow();
        }

        /// <summary>
        /// Highlights are cleared on the calling thread, while hiding is queued to the dispatcher.
        /// A pending SelectAsync task is not completed here, and its activation subscription stays
        /// in place.
        /// </summary>
        public void Close()
        {
            _highlightDisplay.ClearAllHighlights();
            _dispatcher.InvokeAsync(() =>
            {
                var view = _screenRegionSelectorViewModel.GetView() as Window;
                if (view == null)
                {
                    return;
                }

                view.Hide();
                _screenRegionSelectorViewModel.ScreenRegionHighlightChanged -= OnScreenRegionHighlightChanged;
            });
        }

        public IntPtr GetWindowHandle()
        {
            var handle = IntPtr.Zero;
            // Invoke blocks until the delegate has run on the UI thread, so handle is assigned
            // before it is returned. Called from the UI thread itself, the delegate runs inline.
            _dispatcher.Invoke(() => { handle = (_screenRegionSelectorViewModel.GetView() as Window).GetHandle(); });
            return handle;
        }

        private void ShowWindow()
        {
            dynamic settings = new ExpandoObject();
            settings.ShowInTaskbar = false;
            settings.Name = "MoveWindowOverlay";
            settings.Title = "MoveWindowOverlay";
            settings.IsHitTestVisible = true;
            // The margin is in pixels beyond each screen edge, and both offsets and both sizes use
            // the X conversion. With a 1:1 conversion on a 1920x1080 screen, the window sits at
            // (-400,-400) with a minimum size of 2720x1880.
            double overlayMargin = 400;
            settings.Left = -_eyeTrackingScreenProvider.TrackedScreen().XPixelToDiu(overlayMargin);
            settings.Top = -_eyeTrackingScreenProvider.TrackedScreen().XPixelToDiu(overlayMargin);
            settings.MinHeight = _eyeTrackingScreenProvider.TrackedScreen().GetDiuScreenHeight() + _eyeTrackingScreenProvider.TrackedScreen().XPixelToDiu(overlayMargin * 2);
            settings.MinWidth = _eyeTrackingScreenProvider.TrackedScreen().GetDiuScreenWidth() + _eyeTrackingScreenProvider.TrackedScreen().XPixelToDiu(overlayMargin * 2);

            // Subscribing and showing happen on the UI thread. At most one highlight
            // subscription is kept, so Close removes it.
            _dispatcher.Invoke(() =>
            {
                _screenRegionSelectorViewModel.ScreenRegionHighlightChanged -= OnScreenRegionHighlightChanged;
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
            return _screenRegionSelectorViewModel.Selected;
        }

        /// <summary>
        /// Unsubscribing first means a later activation cannot reach SetResult for this task, which
        /// would throw because the task is already completed.
        /// </summary>
        private void OnScreenScreenRegionActivated(object sender, ScreenRegion e)
        {
            _screenRegionSelectorViewModel.ScreenRegionActivated -= OnScreenScreenRegionActivated;
            _dispatcher.InvokeAsync(() => ((Window) _screenRegionSelectorViewModel.GetView()).Hide());
            _currentTask.SetResult(e);
        }
    }
}
