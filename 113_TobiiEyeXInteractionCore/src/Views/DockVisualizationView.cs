/*
 * Overlay window built on the closeable-only-by-force base, created with full-screen mode turned
 * off.
 */
using Tobii.EyeX.Interaction.UI.Common;

namespace Tobii.EyeX.Interaction.Core.Views
{
	public partial class DockVisualizationView : NotCloseableOverlayWindow
	{
		public DockVisualizationView(TemporaryCommon.IEyeTrackingScreenProvider screenManager)
			: base(screenManager, false)
		{
		}
	}
}
