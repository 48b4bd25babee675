/*
 * Carries no data; its arrival is the whole message.
 */
namespace Tobii.Experience.Streaming.Domain.Streams.Device.CameraSetChanged
{
	#region ClassDeclaration
	public class CameraSetChangedData
	#endregion
	{
	}
}
