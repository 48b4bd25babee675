using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Common.Interop;
using Tobii.Tech.NETCommon.Interop;
using Tobii.EyeX.Common.Ioc;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.Windows;

namespace Tobii.EyeX.Mediation
{
	/// <summary>
	/// Holds top-level windows by handle, with bounds in physical pixels and a stacking value where
	/// a larger value means nearer the top.
	/// </summary>
	public class WindowCache
	{
		/// <summary>
		///     Using concurrent dictionary to make sure the set and get operation works, because
		///		multiple threads are accessing the data
		/// </summary>
		private readonly ConcurrentDictionary<IntPtr, WindowInfoMgd> _windowsInfo = new ConcurrentDictionary<IntPtr, WindowInfoMgd>();

		private readonly User32Facade _user32 = new User32();

		// These windows are of no interest to us, we never want to consider them
		private static readonly HashSet<string> _windowClassNamesToIgnore = new HashSet<string>(new[] {
			"Shell_LightDismissOverlay",
			"ImmersiveLauncher",
			"ImmersiveBackgroundWindow"
		});

		#region API
		public WindowInfoMgd GetWindowInfo(IntPtr hwnd)
		{
			return _windowsInfo.GetValueOrDefault(hwnd);
		}

		public IEnumerable<IntPtr> FindWindowHandles(Rectangle bounds, bool skipDisabled = false)
		{
			var result = FindWindowInfosInternal(bounds, skipDisabled);
			return result.Keys;
		}

		public IEnumerable<WindowInfoMgd> FindWindowInfos(Rectangle bounds, bool skipDisabled = false)
		{
			var result = FindWindowInfosInternal(bounds, skipDisabled);
			return result.Values;
		}

		#endregion

		#region Utility

		/// <summary>
		///     Helper function to take care of dpi - converting logial points to physical points.
		///     @see https://msdn.microsoft.com/en-us/library/windows/desktop/ms633506.aspx
		/// </summary>
		private Rectangle HandleDpi(IntPtr hwnd, Win32Rect rect)
		{
			// sometimes the window info contains all zeroes - this is most likely
			// windows just being weird, so we just discard it.
			if (rect.Width == 0 && rect.Height == 0)
			{
				// An all-zero size yields an empty rectangle at the origin, which intersects no
				// search area.
				return new Rectangle(0, 0, 0, 0);
			}

			var topLeft = new Win32Point(rect.Left, rect.Top);
			var bottomRight = new Win32Point(rect.Right, rect.Bottom);

			//check what monitor the window is using
			_user32.LogicalToPhysicalPointForPerMonitorDpi(hwnd, ref topLeft);
			_user32.LogicalToPhysicalPointForPerMonitorDpi(hwnd, ref bottomRight);

			// Both corners are converted, so width and height are in physical pixels.
			return new Rectangle(topLeft.X, topLeft.Y, bottomRight.X - topLeft.X, bottomRight.Y - topLeft.Y);
		}

		/// <summary>
		///     Go through all windows and populate the cache.
		/// </summary>
		public void PopulateCache()
		{
			int count = 0;
			var otherEnumDelegate = new User32Facade.EnumWindowsDelegate((hWnd, lParam) =>
			{
				// FindWindowEx walks top-level windows from the top of the stack down, so the
				// first window gets -1, the next -2, and so on; ordering by descending value
				// restores top-to-bottom order.
				count--;
				return true;
			});

			IntPtr hwnd = IntPtr.Zero;

			// Starts with every cached handle; any handle not seen again in this pass is removed
			// afterwards.
			var laterRemovals = new List<IntPtr>();
			laterRemovals.AddRange(_windowsInfo.Keys);

			// Caps the walk at 1000 windows so a changing window list cannot loop forever.
			for (int i = 0; i < 1000; i++)
			{
				hwnd = _user32.FindWindowEx(IntPtr.Zero, hwnd, null, null);
				if (hwnd == IntPtr.Zero || !otherEnumDelegate(hwnd, 0x29a))
				{
					break;
				}

				var winInfo = new User32Facade.WindowInformation();
				if (_user32.GetWindowInfo(hwnd, ref winInfo))
				{
					var info = new WindowInfoMgd
					{
						z = count,
						hwnd = hwnd,
						exStyle = (uint) winInfo.dwExStyle,
						winRect = HandleDpi(hwnd, winInfo.rcWindow)
					};

					// Ignored windows are neither cached nor taken off the removal list, so an
					// entry left over for them is dropped.
					if (!OnIgnoreList(hwnd))
					{
						_windowsInfo.AddOrUpdate(hwnd, info, (key, val) => info);
						laterRemovals.Remove(hwnd);
					}
				}
			}

			// Remove old windows that did not exist.
			foreach (var removalHwnd in laterRemovals)
			{
				_windowsInfo.TryRemove(removalHwnd, out _);
			}
		}

		/// <summary>
		///     Gets a stack of windows related to a rectangle and
		///     sorts them according to the Z-index.
		/// </summary>
		private IEnumerable<WindowInfoMgd> GetStack(Rectangle rect)
		{
			var returnList = new List<WindowInfoMgd>();
			foreach (var wif in _windowsInfo.Values)
			{
				if (wif.winRect.IntersectsWith(rect))
				{
					returnList.Add(wif);
				}
			}

			// Topmost first, so the first rectangle that contains a point belongs to the window
			// drawn on top there.
			return returnList.OrderByDescending(wif => wif.z).ToList();
		}


		/// <summary>
		/// Finds the windows visible within the given bounds.
		/// </summary>
		/// <param name="bounds">Search area</param>
		/// <param name="skipDisabled">Skip disabled windows</param>
		/// <returns></returns>
		private IDictionary<IntPtr, WindowInfoMgd> FindWindowInfosInternal(Rectangle bounds, bool skipDisabled = false)
		{
			// Rebuilds the cache at most once per 100 ms across all callers, because Delayer keeps
			// a single static timestamp; the skipDisabled flag has no effect here.
			Delayer.CallIfPassed(PopulateCache, 100);

			return GetWindowsFromCache(bounds);
		}

		private bool OnIgnoreList(IntPtr windowHandle)
		{
			var buffer = new StringBuilder(256);

			_user32.GetClassName(windowHandle, buffer, 256);

			return _windowClassNamesToIgnore.Contains(buffer.ToString());
		}

		#endregion

		private Dictionary<IntPtr, WindowInfoMgd> GetWindowsFromCache(Rectangle bounds)
		{
			var stackOfWindows = GetStack(bounds).ToArray();

			if (!stackOfWindows.Any())
			{
				return new Dictionary<IntPtr, WindowInfoMgd>();
			}

			var returnList = new Dictionary<IntPtr, WindowInfoMgd>();

			const int gridDistance = 8;

			// Grid step in pixels; for example, a width of 100 gives a step of 12, so samples fall
			// at 0, 12, ..., 84 from the left edge.
			int xSteps = (int) (bounds.Width / gridDistance);
			int ySteps = (int) (bounds.Height / gridDistance);

			// iterate of a grid of the whole rect
			for (int j = 0; j < gridDistance; j++)
			{
				for (int i = 0; i < gridDistance; i++)
				{
					var x = bounds.Left + (i * xSteps);
					var y = bounds.Top + (j * ySteps);
					var currVec = new Vector2(x, y);

					var wifMin = stackOfWindows.First();
					int index = 0;

					// Finds the topmost window containing the sample point; if none contains it,
					// the last, lowest window is used.
					do
					{
						wifMin = stackOfWindows[index];
						index++;
					} while (!wifMin.winRect.ContainsNoEmptyCheck(ref currVec) && index < stackOfWindows.Count());

					var hwnd = wifMin.hwnd;
					bool isLayered = (wifMin.exStyle & (uint) EWindowExtendedStyle.WS_EX_LAYERED) != 0;
					bool isTransparent = (wifMin.exStyle & (uint) EWindowExtendedStyle.WS_EX_TRANSPARENT) != 0;

					if (!isLayered && !isTransparent)
					{
						if (!returnList.ContainsKey(hwnd))
						{
							returnList.Add(hwnd, wifMin);
						}

						continue;
					}

					// Layered or transparent windows may let input through, so the system is asked
					// which window really lies under the point.
					if (isLayered && isTransparent)
					{
						hwnd = ShootLayered(new Win32Point((int) x, (int) y));
					}
					else if (isLayered)
					{
						hwnd = ShootLayered(new Win32Point((int) x, (int) y));
					}
					else
					{
						hwnd = ShootTransparent(new Win32Point((int) x, (int) y));
					}

					if (OnIgnoreList(hwnd))
					{
						Console.WriteLine("oh noes, we shotgunned on a window that should be ignored!");
						continue;
					}

					if (!returnList.ContainsKey(hwnd))
					{
						// Reuses that window's cached entry so its stacking value is kept; if it
						// is not cached, the overlay's entry is stored under the new handle.
						if (hwnd != wifMin.hwnd)
						{
							// found a new remote hwnd but we need to give it some z value
							foreach (var val in stackOfWindows)
							{
								if (val.hwnd == hwnd)
								{
									wifMin = val;
									break;
								}
							}
						}
						returnList.Add(hwnd, wifMin);
					}
				} // for loop end
			}

			return returnList;
		}

		private IntPtr ShootLayered(Win32Point p)
		{
			var windowUnder = _user32.WindowFromPoint(p); // does not take layered into account on win7
			// Resolves to the top-level root so the result matches the handles held in the cache.
			var windowUnderparent = _user32.GetAncestor(windowUnder, (uint) User32Facade.GetAncestorFlags.GaRoot);
			return windowUnderparent;
		}

		private IntPtr ShootTransparent(Win32Point p)
		{
			// Searches only the desktop's direct children, skipping invisible and transparent
			// ones.
			var windowUnderTransparency = _user32.ChildWindowFromPointEx(_user32.GetDesktopWindow(), p,
				(uint) (User32Facade.GroupFlags.CwpSkipinvisible | User32Facade.GroupFlags.CwpSkiptransparent));
			return windowUnderTransparency;
		}
	}
}
