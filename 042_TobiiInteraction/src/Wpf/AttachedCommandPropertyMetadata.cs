using System;
using System.Windows;
using System.Windows.Input;

namespace Tobii.Interaction.Wpf
{
    /// <summary>
    /// Metadata for an attached command property: the callback gets the element and the new
    /// command (null when the command is cleared).
    /// </summary>
    public class AttachedCommandPropertyMetadata : FrameworkElementPropertyMetadata
    {
        public AttachedCommandPropertyMetadata(Action<FrameworkElement, ICommand> commandChanged)
            : base(null, (element, e) => commandChanged(element, e.NewValue as ICommand))
        {
        }
    }
}
