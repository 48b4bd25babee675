/*
 * Dims a screen by laying a partly opaque window over it, where a brightness of 1 means no dimming
 * and lower values make the window darker. All window and opacity work is queued on the
 * application dispatcher. SetBrightness applies a single value, while AnimateBrightness steps
 * through values until the animation reports it should stop. The window is created lazily on the
 * first update while the screen is Active, and it is torn down when the bounds change or on
 * Dispose.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Actions.DimScreen.UI;
using Tobii.Experience.Streaming.Domain.Actions;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Experience.Streaming.Actions.DimScreen
{
  internal sealed class OverlayDimmableScreen : DimmableScreenBase, IOverlayDimmableScreen
  {
    /// <summary>
    /// Caps the darkening, so even a fully dimmed screen stays partly visible.
    /// </summary>
    private const double MaxOpacity = 0.75;
    private Rectangle _bounds;
    private DimOverlayViewModel _viewModel;
    private DimOverlayWindow _window;
    private double _currentBrightness;

    public Rectangle Bounds
    {
      get => _bounds;
      set
      {
        if (_bounds == value)
        {
          return;
        }

        _bounds = value;
        if (_window == null)
        {
          return;
        }

        // Only an existing window is rebuilt; otherwise the new bounds are simply used when the
        // window is first created.
        ReCreateWindow();
      }
    }

    public OverlayDimmableScreen(string deviceName, string[] deviceInstancePaths, Rectangle bounds) : base(deviceName, deviceInstancePaths)
    {
      _bounds = bounds;
      // Brightness 1 gives opacity 0, so the overlay starts hidden.
      _currentBrightness = 1;
    }

    public override double GetCurrentBrightness()
    {
      return _currentBrightness;
    }

    public override async Task SetBrightness(double brightness, CancellationToken token)
    {
      try
      {
        // Passing the token lets a queued update be cancelled before it runs; the resulting
        // TaskCanceledException is logged, not rethrown.
        await Application.Current.Dispatcher.InvokeAsync(() =>
        {
          _currentBrightness = brightness;
          UpdateOpacityAndVisibility(ComputeOpacity());
        }, DispatcherPriority.Render, token);
      }
      catch (TaskCanceledException)
      {
        this.LogDebug("DimScreen overlay animation was canceled");
      }
    }

    public override async Task AnimateBrightness(IAnimatedBrightness animatedBrightness)
    {
      try
      {
        // One dispatcher call per step, so the UI thread renders each frame in between until
        // ShouldEvaluate turns false.
        while (animatedBrightness.ShouldEvaluate)
        {
          await Application.Current.Dispatcher.InvokeAsync(() =>
          {
            _currentBrightness = animatedBrightness.ComputeValue();
            UpdateOpacityAndVisibility(ComputeOpacity());
          }, DispatcherPriority.Render);
        }
      }
      catch (TaskCanceledException)
      {
        this.LogDebug("DimScreen overlay animation was canceled");
      }
    }

    private void DestroyWindow()
    {
      _window?.Close();
      _window = null;
      
      this.LogDebug("Dim overlay window destroyed for " + IdForLogging);
    }

    private void ReCreateWindow()
    {
      Application.Current.Dispatcher.InvokeAsync(() =>
      {
        DestroyWindow();
        // Recreates the window at the current _bounds only if the screen is Active, and reapplies
        // the last opacity.
        UpdateOpacityAndVisibility(ComputeOpacity());
      }, DispatcherPriority.Render);
    }

    public override void Dispose()
    {
      Application.Current.Dispatcher.InvokeAsync(DestroyWindow);
    }

    private double ComputeOpacity()
    {
      // Example: brightness 0.4 gives 0.75 × 0.6 = 0.45, and brightness 0 gives the full 0.75.
      return MaxOpacity * (1.0 - _currentBrightness);
    }

    private void UpdateOpacityAndVisibility(double opacity)
    {
      if(Active && _window == null) { CreateDimWindow(); }
      
      if (_window == null) { return; }

      _viewModel.Opacity = opacity;
      // Hides the window at opacity zero or below, so a fully bright screen shows no overlay.
      _window.Visibility = _viewModel.Opacity <= 0 ? Visibility.Hidden : Visibility.Visible;
    }

    private void CreateDimWindow()
    {
      if(_window != null) { return; }
      
      this.LogDebug("Dim overlay window created for " + IdForLogging);

      _viewModel = new DimOverlayViewModel();

      _window = new DimOverlayWindow()
      {
        Width = _bounds.Width,
        Height = _bounds.Height,
        Top = _bounds.Top,
        Left = _bounds.Left,
        DataContext = _viewModel
      };
      _window.Show();

      var user32 = new User32();
      user32.SetTransparentToolWindow(_window);
    }
  }
}
