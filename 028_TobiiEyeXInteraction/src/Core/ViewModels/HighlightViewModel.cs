/*
 * Keeps the list of highlight frames drawn over interactors and drives the frames' activation
 * animation. Every public entry first checks the UI dispatcher and re-invokes itself there
 * synchronously, so the frame collection only changes on that thread. Activate is re-invoked at
 * Render priority. Frames are InteractorViewModels whose device-pixel bounds are turned into DIUs
 * relative to the tracked screen, and FocusedInteractors exposes them read-only. The id of an
 * interactor being activated shields its frame from clearing until the animation callback runs.
 * WindowVisibility stays Visible while activating or while any frame remains, and most changes
 * re-announce it.
 */
namespace Tobii.EyeX.Interaction.Core.ViewModels
{
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Linq;
  using System.Windows;
  using System.Windows.Media;
  using Caliburn.Micro;
  using Action = System.Action;
  using Tech.NETCommon.ClrExtensions;
  using Tech.NETCommon.Displays;
  using Foundation;
  using Foundation.Extensions;
  using Foundation.Interactors;
  using Tech.NETCommon.Mathematics;
  using TemporaryCommon;
  using Rectangle = Tech.NETCommon.Mathematics.Rectangle;
  using Tobii.EyeX.Interaction.Settings.Configuration;

  public class HighlightViewModel : PropertyChangedBase, IHighlightDisplay
  {
    /// <summary>
    /// Raised when Highlight gets a null interactor list, and by ForceToFront.
    /// </summary>
    public event EventHandler EmergencyVisibility;

    private readonly IEyeTrackingScreenProvider _screenManager;
    private readonly ObservableCollection<InteractorViewModel> _interactors;
    private readonly System.Windows.Threading.Dispatcher _dispatcher;
    private readonly IUserSettings _userSettings;

    /// <summary>
    /// Empty means no activation is running; clears and Unhighlight compare frame ids against it.
    /// </summary>
    private string _activatingInteractorId = string.Empty;
    private HighlightStyle _style;
    private bool _isEnabled = true;
    private Geometry _clipGeometry;
    private List<WindowOccluder> _occluders;

    public HighlightViewModel(IEyeTrackingScreenProvider screenManager, System.Windows.Threading.Dispatcher dispatcher, IUserSettings userSettings)
    {
      _screenManager = screenManager;
      _dispatcher = dispatcher;
      _userSettings = userSettings;
      _occluders = null;

      _interactors = new ObservableCollection<InteractorViewModel>();

      // The read-only wrapper reflects every later change to _interactors.
      FocusedInteractors = new ReadOnlyObservableCollection<InteractorViewModel>(_interactors);
    }

    public ReadOnlyObservableCollection<InteractorViewModel> FocusedInteractors { get; private set; }

    public HighlightStyle Style
    {
      get => _style;
      set => this.SetProperty(ref _style, value);
    }

    /// <summary>
    /// Only the two Highlight overloads read this, and setting it raises no change notification.
    /// </summary>
    public bool IsEnabled
    {
      get => _isEnabled;
      set => _isEnabled = value;
    }

    public Geometry ClipGeometry
    {
      get => _clipGeometry;
      set => this.SetProperty(ref _clipGeometry, value);
    }

    private bool IsActivating => !string.IsNullOrEmpty(_activatingInteractorId);

    /// <summary>
    /// For example, with no frames and no activation it is Collapsed; a single frame, or an
    /// activation in progress with no frames, makes it Visible.
    /// </summary>
    public Visibility WindowVisibility => (IsActivating || FocusedInteractors.Count > 0) ? Visibility.Visible : Visibility.Collapsed;

    public void Activate(IHighlightableInteractor interactor, Action activationCallback)
    {
      if (!_dispatcher.CheckAccess())
      {
        _dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new Action<IHighlightableInteractor, Action>(Activate), interactor, activationCallback);
        return;
      }

      // Looked up before the clear so that a frame for this id found now can still be animated.
      var viewModel = InteractorFromId(interactor.Id);

      // Set before the clear so frames with this id survive it; other frames go unless their focus
      // type is ActivationFocus.
      _activatingInteractorId = interactor.Id;
      ClearNonActivatingInteractors();

      if (viewModel != null)
      {
        // Added back if the clear above removed it, and only then, so no duplicate frame appears.
        // Without this the animation would have no frame to run on.
        if (!_interactors.Contains(viewModel))
        {
          _interactors.Add(viewModel);
        }
        // The frame stores this callback and runs it when its animation reports completion; it
        // ends the activation, drops all frames and only then answers the caller.
        viewModel.Activate(() =>
        {
            _activatingInteractorId = string.Empty;
            ClearAllHighlights();
            
            NotifyOfPropertyChange(() => WindowVisibility);
            
            activationCallback?.Invoke();
        });
      }
      else
      {
        // Without a matching highlight there is nothing to animate, so the caller is answered at
        // once. The activating id is reset at once as well.
        _activatingInteractorId = string.Empty;
        // Here the caller is answered before the frames are cleared, which is the reverse of the
        // animated path.
        activationCallback?.Invoke();
        ClearAllHighlights();
        NotifyOfPropertyChange(() => WindowVisibility);
      }
    }

    /// <summary>
    ///  Displays a highlight around the supported interactors.
    /// </summary>
    /// <param name="shouldClearPreviousHighlight"> Indicates whether previous highlight should be cleared. In most cases, we want to clear the previous highlight when we show a new highlight. When it comes to certain cases that we want to display both
    /// of the highlights, this could set to false to avoid clearing.</param>
    public void Highlight(IEnumerable<IHighlightableInteractor> interactors, 
                          Action highligthedCallback,
                          // By default we want to clean previous highlights when we display new highlights.
                          bool shouldClearPreviousHighlight = true) 
    {
      // Checked before the dispatcher hop, so a disabled call returns on any thread and the
      // callback is never invoked.
      if (!IsEnabled)
      {
        return;
      }

      if (!_dispatcher.CheckAccess())
      {
        _dispatcher.Invoke(new Action<IEnumerable<IHighlightableInteractor>, Action, bool>(Highlight), interactors, highligthedCallback, shouldClearPreviousHighlight);
        return;
      }

      // With false, new frames are appended beside the existing ones; no check is made for an id
      // already present.
      if (shouldClearPreviousHighlight)
      {
        ClearNonActivatingInteractors();
      }

      if (interactors != null)
      {
        foreach (var interactor in interactors)
        {
          _interactors.Add(ToViewModel(interactor));
        }

        NotifyOfPropertyChange(() => WindowVisibility);
      }
      else
      {
        // A null list adds no frames, and the callback below is still invoked.
        EventHandlerExtensions.Raise(EmergencyVisibility, this, EventArgs.Empty);
      }

      highligthedCallback?.Invoke();
    }

    /// <summary>
    /// The bounds are in device pixels; the frame gets the id "Empty", no window id and a zero
    /// margin.
    /// </summary>
    public void Highlight(Rect bounds,
                          Action highligthedCallback = null,
                          FocusType focusType = FocusType.ActivationFocus)
    {
      if (!_dispatcher.CheckAccess())
      {
        _dispatcher.Invoke(new Action<Rect, Action, FocusType>(Highlight), bounds, highligthedCallback, focusType);
        return;
      }

      // The clear runs before the enabled check, so a disabled call still removes non-activating
      // frames but adds none and skips the callback.
      ClearNonActivatingInteractors();

      if (!IsEnabled)
      {
        return;
      }

      _interactors.Add(ToViewModel(bounds, focusType));
      NotifyOfPropertyChange(() => WindowVisibility);

      highligthedCallback?.Invoke();
    }

    /// <summary>
    /// A null or empty id list removes every frame, the activating one included; otherwise only
    /// frames whose WindowId is listed are removed.
    /// </summary>
    public void ClearAllHighlights(IEnumerable<string> windowIds = null)
    {
      if (!_dispatcher.CheckAccess())
      {
        _dispatcher.Invoke(new Action<IEnumerable<string>>(ClearAllHighlights), windowIds);
        return;
      }

      // With no frames there is nothing to remove, and no notification is raised.
      if (!_interactors.Any())
      {
        return;
      }

      if (windowIds != null && windowIds.Any())
      {
        // ToList copies the matches first, so removing them does not change the collection while
        // it is being enumerated.
        _interactors.Where(c => windowIds.Contains(c.WindowId)).ToList().ForEach(c => _interactors.Remove(c));
      }
      else
      {
        _interactors.Clear();
      }

      NotifyOfPropertyChange(() => WindowVisibility);
    }

    /// <summary>
    /// Frames of the given type are removed even if one belongs to the interactor being activated.
    /// </summary>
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

      // The activating frame is kept so its animation can finish, but visibility is still
      // re-announced.
      if (interactor.Id != _activatingInteractorId)
      {
        RemoveInteractor(interactor.Id);
      }

      NotifyOfPropertyChange(() => WindowVisibility);
    }

    public void ForceToFront()
    {
      EventHandlerExtensions.Raise(EmergencyVisibility, this, EventArgs.Empty);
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

    #region Private methods
    /// <summary>
    /// Collects first and removes afterwards, because the collection cannot change during its own
    /// foreach. Frames with the activating id or ActivationFocus stay, and each removed frame's
    /// bounds are set to a 1x1 rectangle first.
    /// </summary>
    private void ClearNonActivatingInteractors()
    {
      var interactorsToClear = new List<InteractorViewModel>();

      foreach (var interactor in _interactors)
      {
        if (interactor.InteractorId != _activatingInteractorId && interactor.FocusType != FocusType.ActivationFocus)
        {
          interactor.DiuBounds = new Rect(0, 0, 1, 1);
          interactorsToClear.Add(interactor);
        }
      }

      foreach (var interactor in interactorsToClear)
      {
        _interactors.Remove(interactor);
      }
    }

    private InteractorViewModel ToViewModel(IHighlightableInteractor interactor, List<Rectangle> occluders = null) =>
        new InteractorViewModel(_userSettings, 
                                interactor.Id,
                                interactor.WindowId,
                                CalculateHiglightBounds((Rect)interactor.HighlightBounds, _screenManager.TrackedScreen()), 
                                interactor.HighlightMargin,
                                interactor.FocusType,
                                _screenManager,
                                occluders);

    /// <summary>
    /// The id "Empty" and a null window id mean ClearAllHighlights with window ids never removes
    /// this frame.
    /// </summary>
    private InteractorViewModel ToViewModel(Rect interactorBounds, FocusType focusType, List<Rectangle> occluders = null) =>
        new InteractorViewModel(_userSettings,
                                "Empty",
                                null,
                                CalculateHiglightBounds(interactorBounds, _screenManager.TrackedScreen()),
                                new Thickness(0),
                                focusType,
                                _screenManager,
                                occluders);

    /// <summary>
    /// Makes bounds relative to the tracked screen's origin before converting; for example
    /// (2000,100,300,50) on a screen whose device bounds start at (1920,0) becomes (80,100,300,50),
    /// which PixelToDiu then converts.
    /// </summary>
    private static Rect CalculateHiglightBounds(Rect interactorBounds, ScreenInformation trackedScreen)
    {
      var relativeDeviceBounds = new Rectangle(interactorBounds.Left - trackedScreen.DeviceBounds.Left,
                                               interactorBounds.Top - trackedScreen.DeviceBounds.Top,
                                               interactorBounds.Width,
                                               interactorBounds.Height);

      return (Rect)trackedScreen.PixelToDiu(relativeDeviceBounds);
    }

    /// <summary>
    /// Returns the first frame with that id, or null when none matches.
    /// </summary>
    private InteractorViewModel InteractorFromId(string interactorId)
    {
      return _interactors.FirstOrDefault(i => i.InteractorId == interactorId);
    }

    private void RemoveInteractor(string interactorId)
    {
      var interactorToRemove = InteractorFromId(interactorId);
      if (interactorToRemove != null)
      {
        interactorToRemove.DiuBounds = new Rect(0, 0, 1, 1);
        _interactors.Remove(interactorToRemove);
      }
    }

    #endregion
  }
}
