/*
 * Keeps the highlight rectangles shown over the tracked screen as InteractorViewModels in an
 * observable collection, which FocusedInteractors exposes read-only. Each public method that
 * touches the collection first re-invokes itself on the dispatcher thread, so all changes happen
 * on that thread. Incoming pixel bounds are made relative to the tracked screen and converted to
 * DIU before a view model is built. While an activation runs, _activatingInteractorId holds its
 * id. That entry, along with ActivationFocus entries, survives the clearing that precedes each new
 * highlight. WindowVisibility is derived rather than stored, so each change ends with an explicit
 * notification for it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Caliburn.Micro;
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.EyeX.Interaction.Core.Interactors;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Mathematics;
using Rectangle = Tobii.Tech.NETCommon.Mathematics.Rectangle;

namespace Tobii.EyeX.Interaction.Core.ViewModels
{
    public class HighlightViewModel : PropertyChangedBase, IHighlightDisplay
    {
        public event EventHandler EmergencyVisibility;
        public ReadOnlyObservableCollection<InteractorViewModel> FocusedInteractors { get; private set; }

        private readonly IEyeTrackingScreenProvider _screenManager;
        private readonly ObservableCollection<InteractorViewModel> _interactors;
        private readonly Dispatcher _dispatcher;
        private readonly IUserSettings _userSettings;
        /// <summary>
        /// An empty string means that no activation is in progress, and IsActivating tests exactly
        /// this.
        /// </summary>
        private string _activatingInteractorId = string.Empty;

        private HighlightStyle _style;
        private Geometry _clipGeometry;
        private List<WindowOccluder> _occluders;
        private bool _isEnabled = true;

        public HighlightViewModel(
            IEyeTrackingScreenProvider screenManager, 
            Dispatcher dispatcher,
            IUserSettings userSettings)
        {
            _screenManager = screenManager;
            _dispatcher = dispatcher;
            _userSettings = userSettings;
            _occluders = null;

            _interactors = new ObservableCollection<InteractorViewModel>();
            FocusedInteractors = new ReadOnlyObservableCollection<InteractorViewModel>(_interactors);
        }

        public HighlightStyle Style
        {
            get { return _style; }
            set 
            {
                this.SetProperty(ref _style, value, "Style");
            }
        }

        /// <summary>
        /// Only the two Highlight methods consult this flag. Activate, Unhighlight and the clear
        /// methods ignore it, and setting it raises no notification.
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set {
                _isEnabled = value;
            }
        }

        public Geometry ClipGeometry
        {
            get { return _clipGeometry; }
            set
            {
                this.SetProperty(ref _clipGeometry, value, "ClipGeometry");
            }
        }

        public Visibility WindowVisibility
        {
            get { return IsActivating || FocusedInteractors.Count > 0 ? Visibility.Visible : Visibility.Collapsed; }
        }

        private bool IsActivating
        {
            get { return !string.IsNullOrEmpty(_activatingInteractorId); }
        }

        public void Activate(IHighlightableInteractor interactor, Action activationCallback)
        {
            // Invoke is synchronous here, at Render priority, so the caller returns only after the
            // activation has been started on the dispatcher thread.
            if (!_dispatcher.CheckAccess())
            {
                _dispatcher.Invoke(DispatcherPriority.Render, new Action<IHighlightableInteractor, Action>(Activate), interactor, activationCallback);
                return;
            }

            // The lookup happens before the id is recorded. ClearNonActivatingInteractors then
            // spares every entry with this id, so a found entry is still listed.
            var interactorToHightlight = InteractorFromId(interactor.Id);
            _activatingInteractorId = interactor.Id;

            ClearNonActivatingInteractors();

            if (interactorToHightlight != null)
            {
                // Added only if it is no longer in the collection, so it never appears twice.
                if (!_interactors.Contains(interactorToHightlight))
                    _interactors.Add(interactorToHightlight);
                // The view model stores this callback and raises its Activated event, and the
                // callback runs only when ActivationAnimationCompleted is called on it. It then
                // ends the activation, clears every highlight including ActivationFocus ones, and
                // finally calls the caller's callback.
                interactorToHightlight.Activate(() =>
                {
                    _activatingInteractorId = string.Empty;
                    ClearAllHighlights();
                    NotifyOfPropertyChange(() => WindowVisibility);
                    activationCallback?.Invoke();
                });
            }
            else
            {
                // With no matching highlight there is nothing to animate, so the activation ends
                // at once. Here the caller's callback runs before the highlights are cleared,
                // which is the reverse of the order above.
                _activatingInteractorId = string.Empty;
                activationCallback?.Invoke();
                ClearAllHighlights();
                NotifyOfPropertyChange(() => WindowVisibility);
            }
        }

        public void Highlight(IEnumerable<IHighlightableInteractor> interactors, Action highligthedCallback, bool shouldClearPreviousHighlight = true)
        {
            // Checked before marshalling, so when disabled the call returns on the calling thread
            // without touching the collection.
            if (!IsEnabled)
            {
                return;
            }

            if (!_dispatcher.CheckAccess())
            {
                _dispatcher.Invoke(new Action<IEnumerable<IHighlightableInteractor>, Action, bool>(Highlight), interactors, highligthedCallback, shouldClearPreviousHighlight);
                return;
            }

            if (shouldClearPreviousHighlight)
            {
                ClearNonActivatingInteractors();
            }
            
            if (interactors != null)
            {
                // Each interactor becomes a new view model without checking for an existing one
                // with the same id. With shouldClearPreviousHighlight false, repeated calls can
                // therefore list the same interactor more than once.
                foreach (var interactor in interactors)
                {
                    _interactors.Add(ToViewModel(interactor));
                }
                NotifyOfPropertyChange(() => WindowVisibility);
            }
            else
            {
                // A null sequence raises EmergencyVisibility instead of adding anything, and the
                // callback below still runs.
                EmergencyVisibility.Raise(this, EventArgs.Empty);
            }

            if (highligthedCallback != null)
                highligthedCallback();
        }

        public void Highlight(Rect bounds, Action highligthedCallback = null, FocusType focusType = FocusType.ActivationFocus)
        {
            if (!_dispatcher.CheckAccess())
            {
                _dispatcher.Invoke(new Action<Rect, Action, FocusType>(Highlight), bounds, highligthedCallback, focusType);
                return;
            }

            // Clearing comes before the IsEnabled test, so a disabled display still drops
            // non-activating highlights even though it adds none.
            ClearNonActivatingInteractors();

            if (!IsEnabled)
            {
                return;
            }

            // The entry gets the id "Empty", a null window id and a zero margin.
            _interactors.Add(ToViewModel(bounds, focusType));
            NotifyOfPropertyChange(() => WindowVisibility);

            if (highligthedCallback != null)
                highligthedCallback();
        }

        public void ClearAllHighlights(IEnumerable<string> windowIds = null)
        {
            if (!_dispatcher.CheckAccess())
            {
                _dispatcher.Invoke(new Action<IEnumerable<string>>(ClearAllHighlights), windowIds);
                return;
            }

            if (!_interactors.Any())
            {
                return;
            }

            if (windowIds != null && windowIds.Any())
            {
                // ToList copies the matches before any removal, so the collection is not changed
                // while Where enumerates it. Entries built from a Rect carry a null WindowId and
                // match only if windowIds contains null.
                _interactors.Where(c => windowIds.Contains(c.WindowId)).ToList().ForEach(c => _interactors.Remove(c));
            }
            else
            {
                // A null or empty windowIds clears everything, including the activating entry and
                // ActivationFocus entries.
                _interactors.Clear();
            }

            NotifyOfPropertyChange(() => WindowVisibility);
        }

        public void ClearHighlightsOfType(FocusType focusType)
        {
            if (!_dispatcher.CheckAccess())
            {
                _dispatcher.Invoke(new Action<FocusType>(ClearHighlightsOfType), focusType);
                return;
            }

            if (!_interactors.Any())
            {
                return;
            }

            // Matching entries are removed even when one of them is the activating interactor.
            _interactors.Where(c => c.FocusType == focusType).ToList().ForEach(c => _interactors.Remove(c));

            NotifyOfPropertyChange(() => WindowVisibility);
        }

        public void Unhighlight(IHighlightableInteractor interactor)
        {
            if (!_dispatcher.CheckAccess())
            {
                _dispatcher.Invoke(new Action<IHighlightableInteractor>(Unhighlight), interactor);
                return;
            }

            // The activating interactor stays until its activation callback clears it. Any other
            // id removes only the first entry that carries it.
            if (interactor.Id != _activatingInteractorId)
            {
                RemoveInteractor(interactor.Id);
            }

            NotifyOfPropertyChange(() => WindowVisibility);
        }

        public void ForceToFront()
        {
            EmergencyVisibility.Raise(this, EventArgs.Empty);
        }

        public void SetOccluders(List<WindowOccluder> occluders)
        {
            if (!_dispatcher.CheckAccess())
            {
                _dispatcher.Invoke(new Action<List<WindowOccluder>>(SetOccluders), occluders);
                return;
            }

            _occluders = occluders;
        }

        private void ClearNonActivatingInteractors()
        {
            // Matches are gathered first and removed afterwards, because removing inside the
            // foreach would change the collection being enumerated. An entry stays if its id is
            // the activating one or its focus type is ActivationFocus.
            List<InteractorViewModel> removeList = new List<InteractorViewModel>();
            foreach (var interactor in _interactors)
            {
                if (interactor.InteractorId != _activatingInteractorId && interactor.FocusType != FocusType.ActivationFocus)
                {
                    // Each removed entry has its bounds collapsed to a 1 by 1 rect at the origin,
                    // as RemoveInteractor also does.
                    interactor.DiuBounds = new Rect(0, 0, 1, 1);
                    removeList.Add(interactor);
                }
            }

            foreach (var toRemove in removeList)
            {
                _interactors.Remove(toRemove);
            }
        }

        private InteractorViewModel ToViewModel(IHighlightableInteractor interactor, List<Rectangle> occluders = null)
        {
            var bounds = (Rect)CalculateHiglightBounds((Rect)interactor.HighlightBounds, _screenManager.TrackedScreen());

            return new InteractorViewModel(
                _userSettings,
                interactor.Id,
                interactor.WindowId,
                bounds,
                interactor.HighlightMargin,
                interactor.FocusType,
                _screenManager,
                occluders);
        }

        private InteractorViewModel ToViewModel(Rect interactorBounds, FocusType focusType, List<Rectangle> occluders = null)
        {
            var bounds = (Rect)CalculateHiglightBounds(interactorBounds, _screenManager.TrackedScreen());

            return new InteractorViewModel(
                _userSettings,
                "Empty",
                null,
                bounds,
                new Thickness(0),
                focusType,
                _screenManager,
                occluders);
        }

        private static Rectangle CalculateHiglightBounds(Rect interactorBounds, ScreenInformation trackedScreen)
        {
            // An interactor at pixel (2020, 100) on a tracked screen whose DeviceBounds start at
            // (1920, 0) becomes (100, 100) with its size unchanged. PixelToDiu then converts that
            // rectangle into the screen's DIU.
            var coords = new Rectangle(
                interactorBounds.Left - trackedScreen.DeviceBounds.Left,
                interactorBounds.Top - trackedScreen.DeviceBounds.Top,
                interactorBounds.Width,
                interactorBounds.Height);

            return trackedScreen.PixelToDiu(coords);
        }

        private InteractorViewModel InteractorFromId(string interactorId)
        {
            // Returns the first entry with this id, or null when none matches.
            return _interactors.FirstOrDefault(i => i.InteractorId == interactorId);
        }

        private void RemoveInteractor(string interactorId)
        {
            var interactor = InteractorFromId(interactorId);
            if (interactor != null)
            {
                interactor.DiuBounds = new Rect(0, 0, 1, 1);
                _interactors.Remove(interactor);
            }
        }
    }
}
