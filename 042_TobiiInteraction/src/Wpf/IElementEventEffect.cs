/*
 * WPF effect applied to an element when an event fires. The event arguments arrive untyped, as
 * object.
 */
using System.Windows;

namespace Tobii.Interaction.Wpf
{
    public interface IElementEventEffect
    {
        void OnEvent(FrameworkElement element, object args);
    }
}
