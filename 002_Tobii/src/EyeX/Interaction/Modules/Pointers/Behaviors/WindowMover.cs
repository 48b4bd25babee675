/*
 * Moves a native window into a screen region and shows a per-screen preview overlay of where it
 * would land. Init creates one PreviewWindowView per screen, keyed by device name, and sets
 * _currentScreenId to empty. Preview and CancelPreview track which screen is showing a preview in
 * _currentScreenId. They send the show and hide work to that preview window's Dispatcher
 * asynchronously. Move works in physical pixels through User32Facade, while the preview code
 * builds the same kind of rectangle in device-independent units.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Tobii.EyeX.Interaction.Modules.Pointers.Views;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Interop;
using Tobii.EyeX.Interaction.TemporaryCommon;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors;

public sealed class WindowMover : IWindowMover
{
    /// <summary>
    /// Style bits tested against dwStyle in IsWindowMovable, so that maximized or minimized windows
    /// are rejected.
    /// </summary>
    private const uint WsMaximize = 0x01000000;
    private const uint WsMinimize = 0x20000000;

    private readonly User32Facade _user32Facade;
    private readonly IEyeTrackingScreenProvider _eyeTrackingScreenProvider;
    /// <summary>
    /// Screen id whose preview is currently shown. Init and CancelPreview set it to string.Empty,
    /// which means no preview is active.
    /// </summary>
    private string _currentScreenId;
    /// <summary>
    /// Keys are screen DeviceName values. GetPreviewWindow matches a key when the requested id
    /// contains it, not by equality.
    /// </summary>
    private readonly Dictionary<string, PreviewWindowView> _previewWindows;

    public WindowMover(User32Facade user32Facade, IEyeTrackingScreenProvider eyeTrackingScreenProvider)
    {
        _eyeTrackingScreenProvider = eyeTrackingScreenProvider;
        _user32Facade = user32Facade;
        _previewWindows = new Dictionary<string, PreviewWindowView>();
    }

    public void Move(IntPtr window, IScreenRegion region, IScreenRegion origin)
    {
        var targetWidth = region.WorkArea.Width;
        var targetHeight = region.WorkArea.Height;
        var targetLeft = region.WorkArea.Left;
        var targetTop = region.WorkArea.Top;

        // A Center region keeps the window's own size and centres it in the work area, and every
        // other position fills the whole work area. If GetWindowRect fails, the work-area
        // rectangle is used unchanged.
        if (region.Position == RegionPosition.Center) 
        {
            var rect = new Win32Rect();
            if(_user32Facade.GetWindowRect(window, ref rect))
            {
                var scaleFactor = 1.0;
                // Make sure there's still space to put window on the monitor
                if (region.WorkArea.Width < rect.Width || region.WorkArea.Height < rect.Height) {
                    // Taking the smaller of the two ratios shrinks the window so that both
                    // dimensions fit while keeping its aspect ratio. The window is only ever
                    // shrunk here, never enlarged.
                    scaleFactor = Math.Min(region.WorkArea.Width / rect.Width, region.WorkArea.Height / rect.Height);
                }
                // Centring example with scale 1: a work-area centre X of 960 and a window 800 wide
                // give a left edge of 960 - 400 = 560.
                targetLeft = region.WorkArea.Center.X - ((rect.Width / 2.0) * scaleFactor);
                targetTop = region.WorkArea.Center.Y - ((rect.Height / 2.0) * scaleFactor);
                targetWidth = rect.Width * scaleFactor;
                targetHeight = rect.Height * scaleFactor;
            }
        }

        // First call it to avoid window size not correct during DPI differences
        _user32Facade.SetWindowPos(window, IntPtr.Zero,
            (int) targetLeft, (int) targetTop,
            (int) targetWidth, (int) targetHeight, 4);

        // The placement is read first so its other fields are kept, and then only the normal
        // rectangle and showCmd are replaced. showCmd 1 is SW_SHOWNORMAL, so a maximized or
        // minimized window is restored into the new normal rectangle.
        var placement = new User32Facade.WINDOWPLACEMENT();
        _user32Facade.GetWindowPlacement(window, ref placement);

        placement.rcNormalPosition = new Win32Rect((int) targetLeft, (int) targetTop,
            (int) (targetLeft + targetWidth), (int) (targetTop + targetHeight));
        placement.showCmd = 1;

        _user32Facade.SetWindowPlacement(window, placement);
    }

    /// <summary>
    /// Runs on the preview window's dispatcher. The colour is reset before hiding so the next Show
    /// starts without the red tint.
    /// </summary>
    private void HideWindow(string screenId)
    {
        this.LogInfo($"Hide window region: {screenId}");
        var previewWindow = GetPreviewWindow(screenId);
        previewWindow?.ResetColor();
        previewWindow?.Hide();
    }

    /// <summary>
    /// The preview is a WPF window, so every coordinate here is in device-independent units. By
    /// default it covers the region's DIU work area. It returns without showing anything if there
    /// is no preview window or no screen information for the region's screen.
    /// </summary>
    private void PreviewWindow(IntPtr window, IScreenRegion region, IScreenRegion origin, bool redPreview)
    {
        this.LogInfo($"Start previewing window:{window}");
        var previewWindow = GetPreviewWindow(region.ScreenId);    
        if (previewWindow == null) return;

        var targetWidth = region.DiuWorkArea.Width;
        var targetHeight = region.DiuWorkArea.Height;
        var targetLeft = region.DiuWorkArea.Left;
        var targetTop = region.DiuWorkArea.Top;

        if (!GetScreenInfo(region.ScreenId, out var screenInfo)) return;

        // Applies when the target is the window's own screen, unless it is a non-centre region of
        // the primary screen. In that case the preview shows where the window already sits.
        // showCmd 3 means maximized, so the screen's work area is shown; otherwise the window
        // rectangle is converted from pixels to DIU.
        if (origin != null && region.ScreenId == origin.ScreenId
            && (!region.Primary || (region.Primary && region.Position == RegionPosition.Center)))
        {
            var placement = new User32Facade.WINDOWPLACEMENT();
            if (_user32Facade.GetWindowPlacement(window, ref placement))
            {
                if (placement.showCmd == 3) //Maximized
                {
                    targetLeft = screenInfo.XPixelToDiu(screenInfo.WorkArea.Left);
                    targetTop = screenInfo.YPixelToDiu(screenInfo.WorkArea.Top);
                    targetWidth = screenInfo.XPixelToDiu(screenInfo.WorkArea.Width);
                    targetHeight = screenInfo.YPixelToDiu(screenInfo.WorkArea.Height);
                }
                else
                {
                    var rect = new Win32Rect();
                    if (_user32Facade.GetWindowRect(window, ref rect))
                    {
                        targetLeft = screenInfo.XPixelToDiu(rect.Left);
                        targetTop = screenInfo.YPixelToDiu(rect.Top);
                        targetWidth = screenInfo.XPixelToDiu(rect.Width);
                        targetHeight = screenInfo.YPixelToDiu(rect.Height);
                    }
                }
            }
        }
        else if (region.Position == RegionPosition.Center)
        {
            // Mirrors the centring in Move. The scale factor comes from the pixel work area, while
            // the size and offsets are converted to DIU before being centred on DiuWorkArea.
            var rect = new Win32Rect();
            if (_user32Facade.GetWindowRect(window, ref rect))
            {
                var scaleFactor = 1.0;
                if (region.WorkArea.Width < rect.Width || region.WorkArea.Height < rect.Height)
                {
                    scaleFactor = Math.Min(region.WorkArea.Width / rect.Width, region.WorkArea.Height / rect.Height);
                }
                targetLeft = region.DiuWorkArea.Center.X - (screenInfo.XPixelToDiu(rect.Width) / 2.0) * scaleFactor;
                targetTop = region.DiuWorkArea.Center.Y - (screenInfo.YPixelToDiu(rect.Height) / 2.0) * scaleFactor;
                targetWidth = screenInfo.XPixelToDiu(rect.Width) * scaleFactor;
                targetHeight = screenInfo.YPixelToDiu(rect.Height) * scaleFactor;
            }
        }

        previewWindow.Width = targetWidth;
        previewWindow.Height = targetHeight;
        previewWindow.Left = targetLeft;
        previewWindow.Top = targetTop;

        // A red preview is switched on by the caller's flag. Otherwise any earlier red tint is
        // cleared, because the same overlay window is reused.
        if (redPreview)
        {
            previewWindow.UpdateColor(Colors.Red);
        }
        else
        {
            previewWindow.ResetColor();
        }

        this.LogDebug($"Preview: {region.ScreenId}, ({targetLeft},{targetTop}),({targetWidth},{targetHeight})");
        previewWindow.Show();
    }

    /// <summary>
    /// When the target screen changes, the old screen's overlay is hidden. The id is copied into a
    /// local first because _currentScreenId is overwritten before the queued lambda runs.
    /// </summary>
    public void Preview(IntPtr window, IScreenRegion region, IScreenRegion origin, bool redPreview)
    {
        if (_currentScreenId != string.Empty && _currentScreenId != region.ScreenId)
        {
            this.LogInfo($"Switch preview window:{window}, Current: {_currentScreenId}, New: {region.ScreenId}");
            var previewWindow = GetPreviewWindow(_currentScreenId);
            var currentScreenId = _currentScreenId;
            previewWindow?.Dispatcher?.InvokeAsync(() => { HideWindow(currentScreenId); });
        }
        _currentScreenId = region.ScreenId;
        // Showing is queued on the target overlay's dispatcher, so this method returns before the
        // preview is positioned or visible.
        GetPreviewWindow(region.ScreenId)?.Dispatcher?.InvokeAsync(() => { PreviewWindow(window, region, origin, redPreview); });
    }

    /// <summary>
    /// Does nothing if no preview is active. Otherwise it queues a hide for the current screen and
    /// clears the tracked id immediately.
    /// </summary>
    public void CancelPreview(IntPtr window)
    {
        if (_currentScreenId != string.Empty)
        {
            this.LogInfo($"Cancel preview window:{window}");
            var previewWindow = GetPreviewWindow(_currentScreenId);
            var currentScreenId = _currentScreenId;
            previewWindow?.Dispatcher?.InvokeAsync(() => { HideWindow(currentScreenId); });
            _currentScreenId = string.Empty;
        }
    }

    /// <summary>
    /// Adds overlays only for device names not already present, so calling it again keeps existing
    /// windows. It also ends tracking of any preview.
    /// </summary>
    public void Init()
    {
        foreach (var screen in _eyeTrackingScreenProvider.Current.Screens)
        {
            if (!_previewWindows.ContainsKey(screen.DeviceName))
            {
                _previewWindows.Add(screen.DeviceName, new PreviewWindowView());
            }
        }
        _currentScreenId = string.Empty;
    }

    /// <summary>
    /// Returns the first entry whose key is contained in deviceName, in dictionary order. If
    /// nothing matches, First throws and the catch turns that into null, and callers treat null as
    /// no preview.
    /// </summary>
    private PreviewWindowView GetPreviewWindow(string deviceName)
    {
        try
        {
            if (!_previewWindows.Any()) return null;
            var res = _previewWindows.First(p => deviceName.Contains(p.Key));
            return res.Value;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// A negative index from FindScreen is treated as no matching screen, in which case the out
    /// value is the default.
    /// </summary>
    private bool GetScreenInfo(string deviceId, out ScreenInformation screenInformation)
    {
        var allScreenInfo = _eyeTrackingScreenProvider.Current;
        var screenIndex = allScreenInfo.FindScreen(a => deviceId.Contains(a.DeviceName));
        if (screenIndex < 0) {
            screenInformation = default(ScreenInformation);
            return false; 
        } else {
            screenInformation = allScreenInfo.Screens[screenIndex];
            return true;
        }
    }

    /// <summary>
    /// Returns false if the window information cannot be read, if the window is maximized or
    /// minimized, or if it is the desktop or shell window.
    /// </summary>
    private static bool IsWindowMovable(User32Facade user32, IntPtr window)
    {
        var windowInfo = new User32Facade.WindowInformation();
        if (!user32.GetWindowInfo(window, ref windowInfo))
        {
            return false;
        }

        if ((windowInfo.dwStyle & WsMaximize) != 0)
        {
            return false;
        }

        if ((windowInfo.dwStyle & WsMinimize) != 0)
        {
            return false;
        }

        if (window == user32.GetDesktopWindow())
        {
            return false;
        }

        if (window == user32.GetShellWindow())
        {
            return false;
        }

        return true;
    }
}
