namespace Tobii.EyeX.Interaction.TemporaryCommon
{
    /// <summary>
    /// GetWindowLong/SetWindowLong indices (GWL_*) that WindowExtensions reads and writes.
    /// </summary>
    public enum WindowLongIndexFlags
    {
        GWL_EXSTYLE = -20,
        GWL_STYLE = -16
    }
}
