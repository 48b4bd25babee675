/*
 * Overlay window that covers one screen with an acrylic blur. Blur shows the window and then turns
 * the effect on, while UnBlur turns the effect off and then hides the window; both return the
 * effect call's result. Once the native handle exists, extended styles make the window pass mouse
 * input through and keep it out of the task switcher.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Interop;
using static Tobii.Tech.NETCommon.Interop.User32;

namespace Tobii.EyeX.Interaction.Modules.Presence.Peeker.UI
{
	public partial class BlurWindow : Window
	{
		private readonly WindowsAcrylicBlur _acrylicBlur;

		public BlurWindow()
		{
			InitializeComponent();

			_acrylicBlur = new WindowsAcrylicBlur();
		}

		public bool Blur()
		{
			Show();
			return _acrylicBlur.EnableBlur(this);
		}

		public bool UnBlur()
		{
			var unblurred = _acrylicBlur.DisableBlur(this);
			Hide();
			return unblurred;
		}

		public void MoveWindowTo(ScreenInformation screen)
		{
			// Uses device-independent bounds, because WPF positions and sizes windows in those
			// units rather than in pixels.
			var diuBounds = screen.GetDiuScreenBounds().ToSystemDrawingRectangle();
			Left = diuBounds.Left;
			Top = diuBounds.Top;
			Width = diuBounds.Width;
			Height = diuBounds.Height - 1; // A window height cannot be the exact same as the screen height. See https://stackoverflow.com/questions/3013306/window-cant-take-full-height 
		}

		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);
			// The native handle first exists here, so the extended style can only be changed from
			// this point on.
			var hwnd = new WindowInteropHelper(this).Handle;
			var user32 = new User32();
			var dCurrentStyle = user32.GetWindowLong(hwnd, User32.WindowLongFlags.ExtendedStyle);
			// ORs the new bits into the current extended style, so the styles WPF already set are
			// kept.
			user32.SetWindowLong(hwnd, User32.WindowLongFlags.ExtendedStyle, dCurrentStyle | WindowStylesExtended.Transparent | WindowStylesExtended.ToolWindow);
		}
	}
}
