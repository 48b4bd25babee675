/*
 * Declares an empty class whose constructor takes no arguments and does nothing.
 */
using System.Runtime.CompilerServices;
using Tobii.EyeX;
using Tobii.Interaction.Wpf;

namespace Tobii.Interaction
{
    public class EventHostingObservable
    {
        public EventHostingObservable()
        {
        }
    }
}
