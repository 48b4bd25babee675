// Stands in for the host app's activation-method setting (the host is not in the tree).
namespace Briteza.Phoenix.Settings.Models
{
    /// <summary>How gaze regions activate: after a dwell, or as soon as they are looked at.</summary>
    public enum ActivationMethod
    {
        Dwell,
        Immediately,
    }
}
