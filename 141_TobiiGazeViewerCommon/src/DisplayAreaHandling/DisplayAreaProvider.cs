/*
 * Keeps pixel and DIU geometry for one selected screen and raises DisplayAreaChanged and
 * ScreenOrientationChanged each time it recomputes that geometry. The selected screen is the
 * primary one until ScreenDeviceName names another. Recalculation is triggered by display-settings
 * changes, by explicit UpdateDisplayArea calls or by a screen switch. Deferred requests arm a
 * one-shot 200 ms timer, while immediate ones run on the caller's thread. A pending flag guarded
 * by _locker merges requests made before the next recalculation starts into one. Events go through
 * the injected dispatcher and run synchronously when raised on its thread.
 */
namespace Tobii.GazeViewer.Common.DisplayAreaHandling
{
	using System;
	using System.Linq;
	using System.Threading;
	using System.Windows;
	using System.Windows.Forms;

	using Microsoft.Win32;
	using ZalreRia.SharedComponents.Utilities;

	public sealed class DisplayAreaProvider : DisposableBase, IDisplayAreaProvider
	{
		private const int UpdateDisplayAreaTimerDueTime = 200;
		private const uint SpiGetWorkArea = 48;

		private readonly DiuConverter _diuConverter = new DiuConverter();
		/// <summary>
		/// Created stopped and armed only as a one-shot by UpdateDisplayArea(false); its callback
		/// runs on a thread-pool thread.
		/// </summary>
		private readonly System.Threading.Timer _updateDisplayAreaTimer;
		private readonly IDispatcherWrapper _dispatcher;

		private readonly object _locker = new object();
		private ScreenOrientation _currentScreenOrientation;
		/// <summary>
		/// True from the moment an update is requested until UpdateDisplayAreaInternal starts; read
		/// and written under _locker, except during the constructor's first update.
		/// </summary>
		private bool _updateDisplayAreaPending;
		/// <summary>
		/// Source of every size, position and work-area value; it is replaced only through
		/// SetDisplayToUse.
		/// </summary>
		private Screen _displayToProvideDataFrom;

		public DisplayAreaProvider(IDispatcherWrapper dispatcher)
		{
			this._dispatcher = dispatcher;
			this._updateDisplayAreaTimer = new System.Threading.Timer(UpdateDisplayAreaTimerCallback, null, Timeout.Infinite, Timeout.Infinite);
			this._currentScreenOrientation = SystemInformation.ScreenOrientation;
			this._displayToProvideDataFrom = Screen.PrimaryScreen;

			// SystemEvents is static and keeps a reference to this handler, so Dispose must detach
			// it.
			SystemEvents.DisplaySettingsChanged += this.SystemEventsOnDisplaySettingsChanged;
			UpdateDisplayAreaInternal();
		}

		public event EventHandler<EventArgs> DisplayAreaChanged;

		public event EventHandler<EventArgs> ScreenOrientationChanged;

		public double DiuHeight { get; private set; }

		public double DiuWidth { get; private set; }

		public double DiuTop { get; private set; }

		public double DiuLeft { get; private set; }

		public DiuSize DiuSize { get { return new DiuSize(this.DiuWidth, this.DiuHeight); } }

		public Rect DiuWorkArea { get; private set; }

		public int PixelWidth { get; private set; }

		public int PixelHeight { get; private set; }

		public PixelSize PixelSize { get { return new PixelSize(this.PixelWidth, this.PixelHeight); } }

		public Point UpperLeftCornerPixelPoint { get; private set; }

		public string ScreenDeviceName { get { return this._displayToProvideDataFrom.DeviceName; } set { SetDisplayToUse(value); } }

		public Rect ToRect()
		{
			return new Rect(this.DiuLeft, this.DiuTop, this.DiuWidth, this.DiuHeight);
		}

		public void UpdateDisplayArea()
		{
			UpdateDisplayArea(false);
		}

		public void UpdateDisplayArea(bool immediate)
		{
			// While an update is pending, later requests are dropped. UpdateDisplayAreaInternal
			// clears the flag when its work starts.
			lock (this._locker)
			{
				if (this._updateDisplayAreaPending)
				{
					return;
				}

				this._updateDisplayAreaPending = true;

				// The immediate path runs inside the lock on the calling thread. Timer updates run
				// on a pool thread and take the lock there.
				if (immediate)
				{
					UpdateDisplayAreaInternal();
					return;
				}

				// The pending flag blocks further requests, so a burst of changes within the due
				// time yields one recalculation timed from the first request, not the last.
				this._updateDisplayAreaTimer.Change(UpdateDisplayAreaTimerDueTime, Timeout.Infinite);
			}
		}

		public Point GetLocalCoordinatesPixelPoint(Point globalCoordinatesPixelPoint)
		{
			// Example: a screen whose upper-left corner is at (1920, 0) maps the global point
			// (2000, 100) to (80, 100).
			var x = globalCoordinatesPixelPoint.X - this.UpperLeftCornerPixelPoint.X;
			var y = globalCoordinatesPixelPoint.Y - this.UpperLeftCornerPixelPoint.Y;

			return new Point(x, y);
		}

		protected override void Dispose(bool disposeManaged)
		{
			this._updateDisplayAreaTimer.Dispose();
			SystemEvents.DisplaySettingsChanged -= this.SystemEventsOnDisplaySettingsChanged;
		}

		private void OnDisplayAreaChanged()
		{
			// The delegate is copied first so the null check and the call use the same handler
			// list even if a subscriber detaches in between.
			var handler = this.DisplayAreaChanged;
			if (handler == null)
			{
				return;
			}
			
			this.RaiseEventOnMainThread(handler, EventArgs.Empty);
		}

		private void OnScreenOrientationChanged()
		{
			var handler = this.ScreenOrientationChanged;
			if (handler == null)
			{
				return;
			}
			
			this.RaiseEventOnMainThread(handler, EventArgs.Empty);
		}

		private void RaiseEventOnMainThread<T>(EventHandler<T> handler, T eventArgs) where T : EventArgs
		{
			Action invocation = () => handler(this, eventArgs);
			
			// On the dispatcher thread the handler runs synchronously; from the timer thread it is
			// queued, so it runs after the lock has been released.
			if (this._dispatcher.CheckAccess())
			{
				invocation();
				return;
			}

			this._dispatcher.BeginInvoke(invocation);
		}

		private void SystemEventsOnDisplaySettingsChanged(object sender, EventArgs e)
		{
			UpdateDisplayArea();
		}

		private void CalculateScreenSize()
		{
			// Pixel sizes are taken raw, while each DIU value is rounded to a whole number by
			// GetDiu; the work area keeps fractional DIU values.
			this.PixelWidth = this._displayToProvideDataFrom.Bounds.Width;
			this.PixelHeight = this._displayToProvideDataFrom.Bounds.Height;

			this.DiuTop = GetDiu(this._displayToProvideDataFrom.Bounds.Top);
			this.DiuLeft = GetDiu(this._displayToProvideDataFrom.Bounds.Left);
			this.DiuWidth = GetDiu(this._displayToProvideDataFrom.Bounds.Width);
			this.DiuHeight = GetDiu(this._displayToProvideDataFrom.Bounds.Height);
			
			this.DiuWorkArea = this.GetDiuWorkArea();
		}

		private void UpdateDisplayAreaTimerCallback(object state)
		{
			lock (this._locker)
			{
				UpdateDisplayAreaInternal();
			}
		}

		private void UpdateDisplayAreaInternal()
		{
			// Cleared first, so requests that arrive during this update schedule another one.
			this._updateDisplayAreaPending = false;

			this.CalculateScreenSize();

			this.UpperLeftCornerPixelPoint = new Point(this._displayToProvideDataFrom.Bounds.X, this._displayToProvideDataFrom.Bounds.Y);

			// Raised after every recalculation, even when no value changed.
			this.OnDisplayAreaChanged();

			// Orientation is read from SystemInformation rather than from the selected screen, and
			// the event fires only when it differs from the last value seen.
			if (this._currentScreenOrientation != SystemInformation.ScreenOrientation)
			{
				this._currentScreenOrientation = SystemInformation.ScreenOrientation;
				this.OnScreenOrientationChanged();
			}
		}

		private int GetDiu(int pixels)
		{
			// Math.Round rounds midpoints to even here, e.g. 2.5 becomes 2 and 3.5 becomes 4.
			return (int)Math.Round(this._diuConverter.ConvertPixelToDiu(pixels));
		}

		private Rect GetDiuWorkArea()
		{
			var workingArea = default(NativeMethods.RECT);
			// The work-area result read into workingArea is not used. The rectangle returned below
			// is the working area of the selected screen.
			NativeMethods.SystemParametersInfo(
				SpiGetWorkArea,
				0,
				ref workingArea,
				0);

			var left = this._diuConverter.ConvertPixelToDiu(this._displayToProvideDataFrom.WorkingArea.Left);
			var top = this._diuConverter.ConvertPixelToDiu(this._displayToProvideDataFrom.WorkingArea.Top);
			var width = this._diuConverter.ConvertPixelToDiu(this._displayToProvideDataFrom.WorkingArea.Width);
			var height = this._diuConverter.ConvertPixelToDiu(this._displayToProvideDataFrom.WorkingArea.Height);

			return new Rect(left, top, width, height);
		}

		private void SetDisplayToUse(string newDisplayDeviceName)
		{
			// A null or unknown name never compares equal, so it falls through and the lookup
			// below falls back to the primary screen.
			if (this._displayToProvideDataFrom.DeviceName.Equals(newDisplayDeviceName))
			{
				return;
			}
			
			// Monitor locks are re-entrant, so the nested lock in UpdateDisplayArea succeeds on
			// this thread; if a timer update is already pending, the immediate request is dropped
			// and the pending update reads the new screen.
			lock (this._locker)
			{
				this._displayToProvideDataFrom = Screen.AllScreens.FirstOrDefault(s => s.DeviceName.Equals(newDisplayDeviceName)) ?? Screen.PrimaryScreen;

				// Trigger a new event in case the display area size/position has changed.
				this.UpdateDisplayArea(true);
			}
		}
	}
}
