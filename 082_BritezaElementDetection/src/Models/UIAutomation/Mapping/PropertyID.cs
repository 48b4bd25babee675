namespace Briteza.ElementDetection.Models.UIAutomation.Mapping
{
    /// <summary>
    /// The values are native property identifiers, passed to GetCurrentPropertyValue as int.
    /// </summary>
    public enum PropertyID
    {
        PropertyID_ProcessId = 30002,
        PropertyID_IsOffscreen = 30022,
    }
}
