/*
 * Holds an Enter and a Leave routed-event handler as a pair, both fixed once constructed.
 */
using System.Windows;

namespace Tobii.GazeSelection.FrameworkAbstraction.QuavaRia
{
    public class QuavaRiaHasGazeChangedEventHandlerStorage
    {
        public QuavaRiaHasGazeChangedEventHandlerStorage(RoutedEventHandler enter, RoutedEventHandler leave)
        {
            Enter = enter;
            Leave = leave;
        }

        public RoutedEventHandler Enter { get; private set; }

        public RoutedEventHandler Leave { get; private set; }
    }
}
