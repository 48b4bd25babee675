/*
 * Declares a blur screen that can switch the peeker presence map and peeker detection on or off
 * and take face data, plus a factory that builds one from a PeekerWindowViewModel.
 */
using Tobii.EyeX.Interaction.Modules.Presence.Peeker.UI;
using Tobii.Experience.Streaming.Domain.Streams.Device.MultiFace;

namespace Tobii.EyeX.Interaction.Modules.Presence
{
    public interface IPeekerScreen : IBlurScreen
    {
        void EnablePeekerPresenceMap(bool presenceMapOn);
        void EnablePeekerDetection(bool peekerDetectionOn);
        void SetFaceData(FaceData[] faceData);
    }

    public interface IPeekerScreenFactory
    {
        IPeekerScreen Create(Peeker.UI.PeekerWindowViewModel dataContext);
    }
}
