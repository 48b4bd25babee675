/*
 * Hides the mouse pointer by replacing every system cursor with a transparent cursor loaded from
 * an embedded resource, and restores the defaults on request. The hidden flag and the lock are
 * static, so all instances share one state. HiddenChanged fires only when the flag actually flips.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.EyeX.Common.Utils
{
	public class MouseCursorConcealer
	{
		public static event EventHandler HiddenChanged = (a, b) => { };

		public static bool IsMouseCursorHidden
		{
			get
			{
				return _isMouseCursorHidden;
			}
			private set
			{
				if (_isMouseCursorHidden == value)
					return;
				_isMouseCursorHidden = value;
				HiddenChanged(null, null);
			}
		}

		public void ConcealCursor()
		{
			lock (Lock)
			{
				if (IsMouseCursorHidden)
					return;
				// If the resource cannot be found, only a warning is logged, and the state is
				// still marked hidden.
				var resourceStreamInfo = System.Windows.Application.GetResourceStream(new Uri("/Tobii.EyeX.Common;component/transparent.cur", UriKind.Relative));
				if (resourceStreamInfo != null)
					using (var cursor = new Cursor(resourceStreamInfo.Stream))
						MouseCursorUtils.SetAllCursors(cursor);
				else
					this.LogWarning("Failed loading transparent cursor");

				IsMouseCursorHidden = true;
				this.LogInfo("Mouse Cursor hidden");
			}
		}

		public void RestoreMouseCursor()
		{
			lock (Lock)
			{
				if (IsMouseCursorHidden == false)
					return;

				// This reloads the system's default cursor set, not whatever cursors were in use
				// before hiding.
				MouseCursorUtils.ResetAllDefaultCursors();
				IsMouseCursorHidden = false;
				this.LogInfo("Mouse Cursors restored");
			}
		}

		private static readonly object Lock = new object();
		private static bool _isMouseCursorHidden;
	}
}
