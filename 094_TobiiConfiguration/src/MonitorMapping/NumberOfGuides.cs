namespace Tobii.Configuration.MonitorMapping
{
    /// <summary>
    /// Guides on the eye tracker's mounting; numbered as the device reports them.
    /// </summary>
    public enum NumberOfGuides
    {
        Unspecified = 0,
        OneGuide = 1,
        TwoGuides = 2
    }
}
