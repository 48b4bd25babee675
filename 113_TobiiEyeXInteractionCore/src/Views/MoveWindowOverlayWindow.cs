/*
 * Borderless, transparent, topmost eye-tracked window that never takes focus, activation or hit
 * tests and stays out of the taskbar; it is full-screen unless the caller passes false.
 */
using System.Windows;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.EyeX.Interaction.UI.Common.Controls;

namespace Tobii.EyeX.Interaction.Core.Views
{
	public class MoveWindowOverlayWindow : EyeTrackedWindow
	{
		public MoveWindowOverlayWindow(IEyeTrackingScreenProvider eyeTrackingScreenProvider, bool isFullScreen=true) : base(eyeTrackingScreenProvider)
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
