using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Win32;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Config.Internal;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.Config
{
	/// <summary>
	/// Provides various monitor and physical monitor related information useful when setting up the coupling between display and eye tracker.
	/// The methods in this class may throw <see cref="TobiiConfigurationException" /> or various other exceptions from the entities
	/// it uses to retrieve information.
	/// </summary>
	public class MonitorInfoProvider : DisposableBase, IMonitorInfoProvider
	{
		[SuppressMessage( "Microsoft.Design", "CA1801:ReviewUnusedParameters", MessageId = "sender",
			Justification = "Event handlers convention" )]
		public event EventHandler DisplaySettingsChanged
		{
			// Subscribers are kept as dictionary keys, so adding the same handler twice registers
			// it only once, and a single removal detaches it.
			add { _displaySettingsChangedSubscribers.TryAdd( value, value ); }
			remove { _displaySettingsChangedSubscribers.Remove( value ); }
		}

		private readonly ConcurrentDictionary<EventHandler, EventHandler> _displaySettingsChangedSubscribers =
			new ConcurrentDictionary<EventHandler, EventHandler>();

		/// <summary>
		/// Creates a MonitorInfoProvider using the default settings for monitor retrieval
		/// </summary>
		public MonitorInfoProvider()
		{
			// The provider listens to a static system event, so it stays referenced until
			// disposed; disposal is what detaches it.
			SystemEvents.DisplaySettingsChanged += OnDisplaySettingsChanged;
		}

		protected override void DisposeManagedResources()
		{
			SystemEvents.DisplaySettingsChanged -= OnDisplaySettingsChanged;
		}

		private void OnDisplaySettingsChanged(object sender, EventArgs e)
		{
			// Subscribers run on a thread-pool task, not on the thread that raised the system
			// event, so handlers must marshal to a UI thread themselves. An exception thrown by
			// one handler stops the remaining handlers and is left on the unobserved task.
			Task.Run(
				() =>
					_displaySettingsChangedSubscribers.Select( kvp => kvp.Value ).ForEach(
						handler => handler( this, new EventArgs() ) ) );
		}

		/// <summary>
		/// Get the physical size (in millimeters) of the monitor with the provided monitor id.
		/// </summary>
		/// <param name="monitorInstanceId">
		/// the <see cref="PhysicalMonitorInstanceId" /> of the monitor
		/// </param>
		/// <returns>the physical monitor size in millimeters</returns>
		/// <exception cref="TobiiConfigurationException">Unspecified error</exception>
		public Size GetMonitorSizeHint( PhysicalMonitorInstanceId monitorInstanceId )
		{
			if( monitorInstanceId == null )
				throw new ArgumentNullException( nameof( monitorInstanceId ) );

			uint width;
			uint height;

			// Any native status other than Success is reported as UnspecifiedError; the specific
			// native code is not passed on.
			if( NativeMethods.tet_config_get_monitor_physical_size( monitorInstanceId.InstanceId, out width, out height ) !=
			    DataTypes.TetConfigStatus.Success )
				throw new TobiiConfigurationException( ConfigurationStatus.UnspecifiedError );

			return new Size( width, height );
		}

		/// <summary>
		/// Tells if the currently tracked monitor has a native aspect ratio
		/// </summary>
		/// <exception cref="TobiiConfigurationException">Unspecified error</exception>
		public bool TrackedMonitorHasNativeAspectRatio()
		{
			var connectionUri = NativeMethodsWrapper.DefaultEyeTrackerUri;
			if( connectionUri == null )
				throw new TobiiConfigurationException( ConfigurationStatus.UnspecifiedError, "Could not retrieve default eye tracker" );

			var monitorId = NativeMethodsWrapper.GetMonitorInstanceId( connectionUri );
			if( monitorId == null )
				throw new TobiiConfigurationException( ConfigurationStatus.IncompleteMonitorConfiguration,
					"Could not retrieve monitor id for the default tracker" );

			return MonitorHasNativeAspectRatio( monitorId );
		}

		/// <summary>
		/// Tells if the monitor with the provided id has a native aspect ratio.
		/// </summary>
		/// <param name="monitorId">monitor id</param>
		/// <returns>- true, if the monitor resolution has a native aspect ratio
		/// - false, otherwise</returns>
		/// <exception cref="TobiiConfigurationException">Unspecified error</exception>
		public bool MonitorHasNativeAspectRatio( PhysicalMonitorInstanceId monitorId )
		{
			double nativeAspectRatio;
			double activeAspectRatio;
			GetNativeAndActiveAspectRatios( monitorId, out nativeAspectRatio, out activeAspectRatio );
			// The two ratios count as equal within 0.01. For example, 16:9 is 1.778 and 16:10 is
			// 1.6, so those differ, while 1.775 against 1.778 would match.
			return Math.Abs( nativeAspectRatio - activeAspectRatio ) < 0.01;
		}

		internal static void GetNativeAndActiveAspectRatios( PhysicalMonitorInstanceId monitorId, out double nativeAspectRatio,
			out double activeAspectRatio )
		{
			// The native resolution is read before the bounds are checked, so a failure there
			// surfaces before the empty-bounds exception.
			var nativeOrEffectiveResolution = NativeMethodsWrapper.GetMonitorNativeResolution( monitorId.InstanceId );

			var bounds = NativeMethodsWrapper.GetScreenBoundsPixels( monitorId );
			// An empty rectangle is the wrapper's signal that the monitor's bounds could not be
			// found.
			if( bounds.Equals( Rectangle.Empty ) )
				throw new TobiiConfigurationException( ConfigurationStatus.InvalidMonitorConfiguration,
					"Could not retrieve resolution of monitor " + monitorId.InstanceId );

			// The native ratio is not orientation-normalized, but the active ratio is always taken
			// as long side over short side. For example, a 1920x1080 monitor rotated to portrait
			// has bounds of 1080x1920, which still gives 1.778.
			nativeAspectRatio = nativeOrEffectiveResolution.Width / nativeOrEffectiveResolution.Height;

			if( bounds.Width > bounds.Height )
			{
				// checking and setting the screen resolution into landscape
				activeAspectRatio = bounds.Width / bounds.Height;
			}
			else // screen is portrait so switch the height and width to find the resolution
			{
				// A square screen, with equal width and height, also lands here and gives 1.0.
				activeAspectRatio = bounds.Height / bounds.Width;
			}
		}

		/// <summary>
		/// Get the boundaries for the screen.
		/// </summary>
		/// <param name="uri">
		/// URL identifying the eye tracker.
		/// </param>
		/// <returns>
		/// the <see cref="Rectangle" /> of the found monitor or empty
		/// </returns>
		/// <exception cref="TobiiConfigurationException">Unspecified error</exception>
		[DebuggerStepThrough]
		public Rectangle GetScreenBoundsPixels( Uri uri )
		{
			// Unlike the overload that takes a monitor id, this one throws when no monitor is
			// mapped to the tracker.
			var monitorId = NativeMethodsWrapper.GetMonitorInstanceId( uri );
			if( monitorId == null )
				throw new TobiiConfigurationException( ConfigurationStatus.IncompleteMonitorConfiguration,
					"Could not retrieve monitor id for the tracker" );

			return NativeMethodsWrapper.GetScreenBoundsPixels( monitorId );
		}

		/// <summary>
		/// Checks whether the monitor is removable.
		/// </summary>
		/// <param name="monitorInstanceId">
		/// The <see cref="PhysicalMonitorInstanceId" /> of the monitor to check
		/// </param>
		/// <returns>true, if the monitor is removable</returns>
		/// <exception cref="TobiiConfigurationException">Unspecified error</exception>
		public bool MonitorIsRemovable( PhysicalMonitorInstanceId monitorInstanceId )
		{
			return NativeMethodsWrapper.MonitorIsRemovable( monitorInstanceId.InstanceId );
		}

		public IEnumerable<string> GetAvailableDisplayDevices()
		{
			return NativeMethodsWrapper.GetDisplayDevices();
		}

		public IEnumerable<PhysicalMonitorInstanceId> GetAvailableMonitors( string displayDevice )
		{
			// ToList makes the native enumeration run once, here, instead of on every later
			// iteration by the caller.
			return NativeMethodsWrapper.GetMonitors( displayDevice ).Select( NativeMethodsWrapper.GetMonitorByDeviceName ).ToList();
		}

		public PhysicalMonitorInstanceId GetMonitorThatContainsTracker( Uri uri )
		{
			string serial;
			try
			{
				// Only a URI that has exactly three '/'-separated parts is accepted. A malformed
				// URI is logged and yields null rather than throwing.
				serial = GetSerialFromUri( uri );
			}
			catch( ArgumentException e )
			{
				this.LogWarning( "Error while getting monitor that contains tracker", e );
				return null;
			}

			return NativeMethodsWrapper.GetMonitorThatContainsTracker( serial );
		}

		public Rectangle GetScreenBoundsPixels( PhysicalMonitorInstanceId monitorId )
		{
			return NativeMethodsWrapper.GetScreenBoundsPixels( monitorId );
		}

		public bool DisplayDeviceIsDuplicated( PhysicalMonitorInstanceId monitorId )
		{
			var displayDevice = GetDisplayDevice( monitorId );
			return IsDisplayDeviceDuplicated( displayDevice );
		}

		private static string GetSerialFromUri( Uri connectionUri )
		{
			var splittedUrl = connectionUri.OriginalString.Split( '/' );
			if( splittedUrl.Length != 3 )
			{
				throw new ArgumentException( "Unsupported URL format: \"" + connectionUri.OriginalString +
				                             "\". Unable to extract serial from URL" );
			}
			return splittedUrl[2];
		}

		private static string GetDisplayDevice( PhysicalMonitorInstanceId monitorInstanceId )
		{
			// This is a linear search over every device and every monitor, and the first device
			// that holds the id wins. It returns null when no device holds it.
			foreach( var currentDisplayDevice in NativeMethodsWrapper.GetDisplayDevices() )
			{
				foreach( var physicalMonitor in NativeMethodsWrapper.GetMonitors( currentDisplayDevice ) )
				{
					if( NativeMethodsWrapper.GetMonitorByDeviceName( physicalMonitor ).Equals( monitorInstanceId ) )
						return currentDisplayDevice;
				}
			}
			return null;
		}

		private static bool IsDisplayDeviceDuplicated( string displayDevice )
		{
			// A null device, meaning the monitor was not found, is reported as not duplicated.
			if( string.IsNullOrEmpty( displayDevice ) )
				return false;
			var monitors = NativeMethodsWrapper.GetMonitors( displayDevice );
			var numberOfMonitors = monitors.Count();
			// More than one monitor on the same display device means the output is mirrored.
			return numberOfMonitors > 1;
		}

		public Size GetMonitorNativeResolution( string monitorInstanceId )
		{
			return NativeMethodsWrapper.GetMonitorNativeResolution( monitorInstanceId );
		}

		public bool FindVideoModeMatchingAspectRatio( string monitorInstanceId, double aspectRatio, double epsilon,
			out Size resolution )
		{
			return NativeMethodsWrapper.FindVideoModeMatchingAspectRatio(
				monitorInstanceId, aspectRatio, epsilon, out resolution );
		}
	}
}
