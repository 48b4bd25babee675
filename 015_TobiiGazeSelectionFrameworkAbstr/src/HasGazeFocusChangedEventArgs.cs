/*
 * Event data saying whether an element gained or lost gaze. The single-argument constructor leaves
 * RoutedEvent unset, so the raiser must assign it before raising, as RegionHasGazeCallback does.
 */
using System.Windows;

namespace Tobii.GazeSelection.FrameworkAbstraction
{
    public sealed class HasGazeFocusChangedEventArgs : RoutedEventArgs
    {
        public HasGazeFocusChangedEventArgs(bool hasGaze)
        {
            HasGaze = hasGaze;
        }

        public HasGazeFocusChangedEventArgs(RoutedEvent routedEvent, bool hasGaze)
        {
            RoutedEvent = routedEvent;
            HasGaze = hasGaze;
        }

        public bool HasGaze { get; private set; }
    }
}
