/*
 * A device raw stream of CameraSetChangedData with hydration turned off, unlike the ambient light
 * level and display area streams.
 */
using Tobii.Experience.Streaming.Domain.Device;

namespace Tobii.Experience.Streaming.Domain.Streams.Device.CameraSetChanged
{
	internal class CameraSetChangedStream : DeviceRawStream<CameraSetChangedData>
	{
		#region Constants
		private const bool EnableHydration = false;
		#endregion
		#region Constructors
		public CameraSetChangedStream(ISubscriber<CameraSetChangedData> subscriber, bool isAvailable) : base(subscriber, EnableHydration, isAvailable) {}
		#endregion
	}
}
