/*
 * Models one highlight frame: its interactor id, window id, DIU bounds, margin, focus type,
 * optional occluder rectangles and the activation handshake. HighlightViewModel calls Activate,
 * which stores the callback and raises Activated. Whatever animates the frame then calls
 * ActivationAnimationCompleted, which runs that stored callback.
 */
namespace Tobii.EyeX.Interaction.Core.ViewModels
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics.CodeAnalysis;
  using System.Windows;
  using Tech.NETCommon.Displays;
  using Foundation;

  using Tech.NETCommon.Mathematics;
  using Rectangle = Tech.NETCommon.Mathematics.Rectangle;
  using Tobii.EyeX.Interaction.Settings.Configuration;
  using TemporaryCommon;

  [SuppressMessage("Microsoft.Naming", "CA1711:IdentifiersShouldNotHaveIncorrectSuffix", Justification = "ViewModel is the correct suffix in this case.")]
  public class InteractorViewModel : ObservableBase
  {
    public event EventHandler Activated;

    private readonly IUserSettings _userSettings;
    private readonly IEyeTrackingScreenProvider _trackedScreenProvider;
    private string _interactorId;
    private string _windowId;
    private Rect _diuBounds;
    private Action _activationCallback;
    private Thickness _margin;
    private FocusType _focusType;

    public InteractorViewModel(IUserSettings userSettings,
                               string interactorId,
                               string windowId,
                               Rect diuBounds,
                               Thickness margin,
                               FocusType focusType,
                               IEyeTrackingScreenProvider trackedScreenProvider,
                               List<Rectangle> occluders = null)
    {
      _userSettings = userSettings;
      _trackedScreenProvider = trackedScreenProvider;
      InteractorId = interactorId;
      DiuBounds = diuBounds;
      Margin = margin;
      FocusType = focusType;
      Occluders = occluders;
      WindowId = windowId;
    }

    /// <summary>
    /// DiuBounds and Margin each also announce the other, so bindings that use both refresh when
    /// either one changes.
    /// </summary>
    public Rect DiuBounds
    {
      get => _diuBounds;
      set
      {
        SetProperty(ref _diuBounds, value);
        NotifyPropertyChanged(nameof(Margin));
      }
    }

    public Thickness Margin
    {
      get => _margin;
      set
      {
        SetProperty(ref _margin, value);
        NotifyPropertyChanged(nameof(DiuBounds));
      }
    }

    public FocusType FocusType
    {
      get => _focusType;
      set => SetProperty(ref _focusType, value);
    }

    public string InteractorId
    {
      get => _interactorId;
      set => SetProperty(ref _interactorId, value);
    }

    public string WindowId
    {
      get => _windowId;
      set => SetProperty(ref _windowId, value);
    }

    /// <summary>
    /// Grows with the logarithm of the frame height and scales with screen height; for example, a
    /// 500 DIU frame gives ln(2)*2.5 ≈ 1.733, and a 1440-pixel screen gives 1440*0.003472… = 5.0,
    /// for about 8.66.
    /// </summary>
    public double BorderThickness
    {
      get
      {
          var referenceLog = Math.Log(DiuBounds.Height / 500 + 1) * 2.5;
          return _trackedScreenProvider.TrackedScreen().DeviceBounds.Height * 0.003472222222222222 * referenceLog;
      }
    }

    public List<Rectangle> Occluders { get; private set; }

    /// <summary>
    /// A later call replaces the stored callback; the callback is not cleared after it runs, so
    /// each completion report invokes it again.
    /// </summary>
    public void Activate(Action activationCallback)
    {
      _activationCallback = activationCallback;
      Activated?.Invoke(this, EventArgs.Empty);
    }

    public void ActivationAnimationCompleted()
    {
      _activationCallback?.Invoke();
    }
  }
}
