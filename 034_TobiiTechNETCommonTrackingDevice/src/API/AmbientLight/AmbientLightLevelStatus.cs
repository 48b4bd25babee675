/*
 * Names the ambient light states, and zero means the level is unknown.
 */
namespace Tobii.Tech.NETCommon.TrackingDevice.API.AmbientLight
{
	public enum AmbientLightLevelStatus
	{
	  Unknown = 0,
	  TooLow = 1,
	  Good = 2
	};
}
