/*
 * Builds a modal yes/no dialog that flags its window for external eye-tracking desktop control
 * while it is shown and clears the flag as it closes. On load, each button is wired either as a
 * gaze-activatable region or as an ordinary Click handler. The Click handler is used when the host
 * is absent or uninitialized, or when registering the region throws. Unload removes the region
 * handlers again. Either path ends in YesClick or NoClick, which set DialogResult and close.
 */
using System;
using System.Windows;
using Tobii.Cx.Popup.Common.Logging;
using Tobii.UpdateNotifier.EyeControl;
using ZalreRia.FrameworkAbstraction.Client.Wpf;

namespace Tobii.UpdateNotifier.Presentation.Dialogs
{
	/// <summary>
	/// Interaction logic for ConfirmDialog.xaml
	/// </summary>
	public partial class ConfirmDialog
	{
		public ConfirmDialog()
		{
			this.InitializeComponent();

			// Check for Windows 7 (version 6.1 == Windows 7)
			if (Environment.OSVersion.Version.Major <= 6 && Environment.OSVersion.Version.Minor <= 1)
			{
				_dialogBorder.CornerRadius = new CornerRadius(8.0, 8.0, 0.0, 0.0);
			}

			this.Closing += (sender, args) =>
			{
				// The flag needs a window handle, so it is cleared in Closing while the handle
				// still exists; a false return is only logged.
				if (!this.MarkAsEyeTracked(false))
				{
					Log.Warn("Failed to unmark ConfirmDialog as eye tracked for external desktop control applications.");
				}
			};

			this.Loaded += (s, e) =>
			{
				if (!this.MarkAsEyeTracked(true))
				{
					Log.Warn("Failed to mark ConfirmDialog as eye tracked for external desktop control applications.");
				}

				if (Application.HostManager != null && Application.HostManager.IsEyeTrackingHostInitialized)
				{
					try
					{
						WpfRegionProperties.SetIsActivatable(_buttonYes, true);
						WpfRegionProperties.AddActivatedHandler(_buttonYes, this.YesClick);
					}
					catch (Exception ex)
					{
						Log.Error("Could not add activate handler to yes button", ex);
						_buttonYes.Click += this.YesClick;
					}
					try
					{
						WpfRegionProperties.SetIsActivatable(_buttonNo, true);
						WpfRegionProperties.AddActivatedHandler(_buttonNo, this.NoClick);
					}
					catch (Exception ex)
					{
						Log.Error("Could not add activate handler to no button", ex);
						_buttonNo.Click += this.NoClick;
					}
				}
				else
				{
					_buttonYes.Click += this.YesClick;
					_buttonNo.Click += this.NoClick;
				}
			};

			this.Unloaded += (s, e) =>
			{
				if (Application.HostManager != null && Application.HostManager.IsEyeTrackingHostInitialized)
				{
					try
					{
						WpfRegionProperties.RemoveActivatedHandler(_buttonYes, this.YesClick);
					}
					catch (Exception ex)
					{
						Log.Error("Could not remove activate handler from yes button", ex);
					}
					try
					{
						WpfRegionProperties.RemoveActivatedHandler(_buttonNo, this.NoClick);
					}
					catch (Exception ex)
					{
						Log.Error("Could not remove activate handler from no button", ex);
					}
				}
			};
		}

		/// <summary>
		/// Hides the base Owner so that setting it through this type also sizes the dialog to the
		/// owner's ActualWidth and ActualHeight; assignment through a plain Window reference
		/// reaches the base setter and skips the resize.
		/// </summary>
		public new Window Owner
		{
			get
			{
				return base.Owner;
			}
			set
			{
				base.Owner = value;
				if (value != null)
				{
					this.Width = this.Owner.ActualWidth;
					this.Height = this.Owner.ActualHeight;
				}
			}
		}

		private void YesClick(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
			this.Close();
		}

		private void NoClick(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
			this.Close();
		}
	}
}
