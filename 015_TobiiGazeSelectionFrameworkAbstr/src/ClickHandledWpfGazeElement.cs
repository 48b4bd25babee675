/*
 * Wraps a WPF element so that one click handler can be attached to it, then swapped or removed
 * without leaving an old subscription behind. The click event depends on the element type: buttons
 * use their Click event, and every other element uses the left mouse button release.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Tobii.GazeSelection.FrameworkAbstraction
{
    public class ClickHandledWpfGazeElement : IWpfGazeElement
    {
        protected ClickHandledWpfGazeElement(FrameworkElement element)
        {
            Element = element;
        }

        public FrameworkElement Element { get; private set; }

        /// <summary>
        /// This is computed on each call, but Element is fixed after construction, so the handler
        /// is always removed from the same event it was added to.
        /// </summary>
        public RoutedEvent ClickRoutedEvent { get { return (Element is ButtonBase) ? ButtonBase.ClickEvent : UIElement.MouseLeftButtonUpEvent; } }

        private RoutedEventHandler _clickEventHandler;
        public RoutedEventHandler ClickEventHandler
        {
            get { return _clickEventHandler; }

            set
            {
                // Assigning the handler already held does nothing, so repeated assignment never
                // subscribes twice. With no element, the new value is not stored and the getter
                // keeps returning the old handler.
                if (_clickEventHandler == value) { return; }
                if (Element == null) { return; }

                if (_clickEventHandler != null)
                {
                    Element.RemoveHandler(ClickRoutedEvent, _clickEventHandler);
                }

                _clickEventHandler = value;

                if (_clickEventHandler != null)
                {
                    // Passing true makes the handler run even for events that another handler has
                    // already marked handled.
                    Element.AddHandler(ClickRoutedEvent, _clickEventHandler, true);
                }
            }
        }
    }
}
