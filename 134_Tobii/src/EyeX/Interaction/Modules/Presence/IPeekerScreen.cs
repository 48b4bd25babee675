/*
 * Blur screen extended with presence-map and detection toggles and a face data input.
 */
namespace Tobii.EyeX.Interaction.Modules.Presence
{
	using Tobii.Tech.NETCommon.TrackingDevice.API.MultiFace;

	public interface IPeekerScreen : IBlurScreen
	{
		void EnablePeekerPresenceMap(bool presenceMapOn);
		void EnablePeekerDetection(bool peekerDetectionOn);
		void SetFaceData(FaceData[] faceData);
	}
}
