namespace Tobii.AvatarCommunication.Commands
{
    /// <summary>
    /// The host and the renderer name the same commands differently; each renderer name shares the
    /// value of the host name it answers or receives.
    /// </summary>
    public enum CommandIndex
    {
        Invalid = 0,
        HostHello = 1,
        ClientHello = HostHello,
        Ack = 2,
        Acknowledge = Ack,
        Exit = 3,
        ClientStop = Exit,
        LoadAvatar = 4,
        SetCurrentAvatarURL = LoadAvatar,
        AvatarLoadSucceeded = 5,
        SetCurrentAvatarLoaded = AvatarLoadSucceeded,
        AvatarLoadFailed = 6,
        SetCurrentAvatarFailed = AvatarLoadFailed,
        SetAvatarCameraSetting = 7,
        GetAvatarCameraSetting = 8,
    }
}
