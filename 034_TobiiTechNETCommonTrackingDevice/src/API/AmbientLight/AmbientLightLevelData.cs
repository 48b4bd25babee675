/*
 * Holds one timestamped ambient light reading whose status may be null.
 */
namespace Tobii.Tech.NETCommon.TrackingDevice.API.AmbientLight
{
	public class AmbientLightLevelData
	{
		public Timestamp Timestamp { get; set; }

		public AmbientLightLevelStatus? Status { get; set; }
    }
}
