/*
 * Disposable blur manager for peekers: it requests blur or unblur, toggles the presence map and
 * face display, takes face data and shows an unknown-face alert.
 */
namespace Tobii.EyeX.Interaction.Modules.Presence
{
	using System;
	using Tobii.Tech.NETCommon.TrackingDevice.API.MultiFace;

	public interface IPeekerBlurManager : IBlurManager, IDisposable
	{
		void RequestPeekerBlurScreen();
		void RequestPeekerUnblurScreen();
		void SetPresenceMapVisible(bool visible);
		void SetPeekerFacesVisible(bool visible);
		void SetFaceData(FaceData[] faces);
		void ShowPeekerUnknownFaceAlert();
	}
}
