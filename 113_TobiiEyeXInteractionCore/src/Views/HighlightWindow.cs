/*
 * Overlay window driven by a highlight view model: on its emergency visibility event it fades in
 * and comes to the front, or it fades out.
 */
using System;
using System.Windows;
using Tobii.EyeX.Interaction.Core.ViewModels;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.EyeX.Interaction.UI.Common;

namespace Tobii.EyeX.Interaction.Core.Views
{
	public partial class HighlightWindow : NotCloseableOverlayWindow
	{
		public HighlightWindow(IHighlightDisplay viewModel, IEyeTrackingScreenProvider screenManager)
			: base(screenManager, true)
		{
			DataContext = viewModel;
			InitializeComponent();

			// On load the window is shown and then hidden once, and only then are the
			// front-raising and emergency handlers attached, so events raised before load are not
			// handled.
			Loaded += (s, e) =>
			{
				Show();
				IsVisibleChanged += (sender, args) =>
				{
					if (IsVisible)
					{
						this.BringToFront();
					}
				};
				Hide();
				viewModel.EmergencyVisibility += OnEmergencyVisibility;
			};
		}

		private void OnEmergencyVisibility(object sender, EventArgs e)
		{
			if (((HighlightViewModel)DataContext).WindowVisibility == Visibility.Visible)
			{
				FadeShow();
				this.BringToFront();
			}
			else
			{
				FadeHide();
			}
		}
	}
}
