namespace Briteza.CommonAccessories
{
    /// <summary>
    /// An accessory with an audio jack: whether a headset is plugged in, and which audio device
    /// the jack is.
    /// </summary>
    public interface IAudioJackProvider
    {
        bool IsAudioJackDevice(string deviceName);

        AudioJackState GetAudioJackState();
    }
}
