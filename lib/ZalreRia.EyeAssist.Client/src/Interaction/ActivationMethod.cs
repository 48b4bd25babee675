namespace ZalreRia.EyeAssist.Client.Interaction
{
    /// <summary>
    /// How a gaze target is activated. DwellControl is the standard: activation by looking at it for the
    /// dwell time (Dwell names the same method).
    /// </summary>
    public enum ActivationMethod
    {
        None = 0,
        DwellControl = 1,
        Dwell = DwellControl,
        SwitchClick = 2,
        DwellClick = 3,
        BlinkClick = 4
    }
}
