using System;

namespace Tobii.EyeX.Config
{
	internal class BaseMonitorMapping
	{
		/// <summary>
		/// Values are stored as given and are not validated.
		/// </summary>
		public BaseMonitorMapping( Uri eyeTrackerUri, PhysicalMonitorInstanceId monitorId, uint nativeAspectRatioWidth,
			uint nativeAspectRatioHeight )
		{
			EyeTrackerUri = eyeTrackerUri;
			MonitorId = monitorId;
			NativeAspectRatioWidth = nativeAspectRatioWidth;
			NativeAspectRatioHeight = nativeAspectRatioHeight;
		}

		public Uri EyeTrackerUri { get; private set; }
		public PhysicalMonitorInstanceId MonitorId { get; private set; }

		/// <summary>
		/// Native aspect ratio width for the mapping. If no native aspect ratio
		/// is defined, use the active resolution's width.
		/// </summary>
		public uint NativeAspectRatioWidth { get; private set; }

		/// <summary>
		/// Native aspect ratio height for the mapping. If no native aspect ratio
		/// is defined, use the active resolution's height.
		/// </summary>
		public uint NativeAspectRatioHeight { get; private set; }
	}

	internal class StandardMonitorMapping : BaseMonitorMapping
	{
		/// <summary>
		/// The left and right line positions are relative values stored as given; no range is
		/// enforced here.
		/// </summary>
		public StandardMonitorMapping( Uri eyeTrackerUri, PhysicalMonitorInstanceId monitorId, double leftLineRelativePosition,
			double rightLineRelativePosition, uint nativeAspectRatioWidth, uint nativeAspectRatioHeight )
			: base( eyeTrackerUri, monitorId, nativeAspectRatioWidth, nativeAspectRatioHeight )
		{
			LeftLineRelativePosition = leftLineRelativePosition;
			RightLineRelativePosition = rightLineRelativePosition;
		}

		public double LeftLineRelativePosition { get; private set; }
		public double RightLineRelativePosition { get; private set; }
	}
}
