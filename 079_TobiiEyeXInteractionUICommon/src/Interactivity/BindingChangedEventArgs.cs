/*
 * Carries a dependency property change inside an EventArgs subclass so it can be raised through
 * ordinary .NET events.
 */
using System;
using System.Windows;

namespace Tobii.EyeX.Interaction.UI.Common.Interactivity
{
    public class BindingChangedEventArgs:EventArgs
    {
        public BindingChangedEventArgs(DependencyPropertyChangedEventArgs e)
        {
            EventArgs = e;
        }

        public DependencyPropertyChangedEventArgs EventArgs { get; private set; }
    }
}
