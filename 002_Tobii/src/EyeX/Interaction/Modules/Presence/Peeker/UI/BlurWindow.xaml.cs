/*
 * Provides the WPF window behind the blur screen and forwards each blur, bounds, dismiss and
 * battery-saver call to a BlurWindowController. The parameterless constructor applies an acrylic
 * blur-behind accent for blur and removes the accent for unblur. The window shows itself when
 * constructed, and the controller is initialised once WPF has created the native window.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using Tobii.Tech.NETCommon.Interop;

namespace Tobii.EyeX.Interaction.Modules.Presence.Peeker.UI;

/// <summary>
/// Interaction logic for BlurWindow.xaml
/// </summary>
public partial class BlurWindow : IBlurScreen, IBlurWindow
{
    /// <summary>
    /// Fetched lazily and cached; while it is still zero, each read asks WindowInteropHelper again.
    /// </summary>
    public nint Handle => _handle == IntPtr.Zero ? (_handle = new WindowInteropHelper(this).Handle) : _handle;

    private readonly BlurWindowController _blurWindowController;
    private nint _handle;

    public BlurWindow() :
        this (pointer => WindowAccentState.SetAccentState(pointer, WindowAccentState.AccentKind.AcrylicBlurBehind),
            pointer => WindowAccentState.SetAccentState(pointer, WindowAccentState.AccentKind.None))
    {}

    public BlurWindow(Func<nint, bool> onBlur, Func<IntPtr, bool> onUnblur)
    {
        // InitializeComponent must run first because DesktopImage and DesktopImageBackground,
        // which go to the controller, are created there.
        InitializeComponent();

        _blurWindowController = new BlurWindowController(this,
                                                         new DesktopImageWrapper(DesktopImage, DesktopImageBackground),
                                                         new ScreenshotProvider(),
                                                         onBlur,
                                                         onUnblur,
                                                         new User32());
        // Showing the window creates the native source, which triggers OnSourceInitialized and so
        // the controller's Initialize.
        Show();
    }

    public void UIAction(Action action)
    {
        this.InvokeUIAction(action);
    }
    
    public void UIActionAsync(Action action)
    {
        this.InvokeUIActionAsync(action);
    }

    public void Blur()
    {
        _blurWindowController.Blur();
    }

    public void Unblur()
    {
        _blurWindowController.Unblur();
    }

    public void SetBounds(Rectangle diuBounds)
    {
        _blurWindowController.SetBounds(diuBounds);
    }

    public void Dismiss()
    {
        _blurWindowController.Dismiss();
    }
    
    public void SetBatterySaverStatus(bool batterySaverOn)
    {
        _blurWindowController.SetBatterySaverStatus(batterySaverOn);
    }

    /// <summary>
    /// Initialize runs after the base call, when the window's native handle exists.
    /// </summary>
    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        _blurWindowController.Initialize();
    }

    #region IBlurWindow Implementation

    double IBlurWindow.Left
    {
        get => Left;
        set => Left = value;
    }

    double IBlurWindow.Top
    {
        get => Top;
        set => Top = value;
    }

    bool IBlurWindow.Activate()
    {
        return Activate();
    }

    void IBlurWindow.Close()
    {
        Close();
    }

    #endregion

    public void OnMoveToWindow()
    {
        //nop
    }

    /// <summary>
    /// Always true.
    /// </summary>
    public bool ShouldHideWindow()
    {
        return true;
    }
}
