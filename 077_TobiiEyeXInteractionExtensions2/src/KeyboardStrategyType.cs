namespace Tobii.EyeX.Interaction.Extensions2
{
    /// <summary>
    /// The keyboard light strategy the settings item offers, stored as the int of
    /// KeyboardSettings.Strategy. The values are those the keyboard light module (111) reads:
    /// 0 lights the gazed zones (its GazedLeftRightRegion), 1 the keys at the gaze (AtGaze).
    /// </summary>
    public enum KeyboardStrategyType
    {
        PlayfieldZones = 0,
        GridReact = 1
    }
}
