/*
 * Configures a borderless, transparent, topmost overlay on the eye-tracked screen that never takes
 * activation, focus or hit tests. It is full-screen unless the caller passes false for
 * isFullScreen.
 */
using System.Windows;
using Tobii.Tech.NETCommon.Displays;
using Tobii.EyeX.Interaction.TemporaryCommon;

namespace Tobii.EyeX.Interaction.Core.Views
{
    public class MoveWindowOverlayWindow : UI.Common.Controls.EyeTrackedWindow
    {
        public MoveWindowOverlayWindow(IEyeTrackingScreenProvider eyeTrackingScreenProvider, bool isFullScreen = true) : base(eyeTrackingScreenProvider)
        {
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            ShowInTaskbar = false;
            ShowActivated = false;
            Topmost = true;
            IsHitTestVisible = false;
            Focusable = false;
            IsFullScreen = isFullScreen;
        }
    }
        
    }
