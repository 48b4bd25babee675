namespace Tobii.EyeX.EyeTracking.DevicesCommunication
{
    /// <summary>
    /// Contains stream type IDs. These are like the StreamTypeBits, but without the bitmask values.
    /// </summary>
    public enum StreamTypeId
    {
        Gaze = 0x500,
        Video = 0x501,
        VideoCleanIr = 0x502,
        Presence = 0x504,
        AlgoDebug = 0x1770,
    }
}
