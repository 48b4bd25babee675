namespace Briteza.ElementDetection.Models.UIAutomation.Mapping
{
    /// <summary>
    /// The values are native pattern identifiers, passed to GetCurrentPattern as int.
    /// </summary>
    public enum PatternIDs
    {
        InvokePattern = 10000,
        ExpandCollapsePattern = 10005,
        TogglePattern = 10015,
    }
}
