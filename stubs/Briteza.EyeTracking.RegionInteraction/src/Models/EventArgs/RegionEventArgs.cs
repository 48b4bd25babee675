// Stands in for the host app's region interaction event arguments (the host is not in the tree).
namespace Briteza.EyeTracking.RegionInteraction.Models.EventArgs
{
    public class FocusChangedEventArgs : System.EventArgs
    {
        public FocusChangedEventArgs(bool hasGaze)
        {
            HasGaze = hasGaze;
        }

        public bool HasGaze { get; }
    }

    public class ActivationEventArgs : System.EventArgs
    {
    }
}
