/*
 * Declares screen blur and unblur requests for peeker detection, switches for the presence map and
 * peeker face overlays, face-data updates and an unknown-face alert.
 */
using System;
using Tobii.Experience.Streaming.Domain.Streams.Device.MultiFace;

namespace Tobii.EyeX.Interaction.Modules.Presence
{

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
