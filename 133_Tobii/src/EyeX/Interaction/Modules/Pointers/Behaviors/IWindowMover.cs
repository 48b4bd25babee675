/*
 * Moves a window handle from an origin region to another screen region, with Init, previews and
 * preview cancellation.
 */
using System;
using System.Windows;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors {
	public interface IWindowMover {
		void Init();
		void Move(IntPtr window, IScreenRegion screenRegion, IScreenRegion origin);
		void Preview(IntPtr window, IScreenRegion screenRegion, IScreenRegion origin, bool previewError);
		void CancelPreview(IntPtr window);
	}
}
