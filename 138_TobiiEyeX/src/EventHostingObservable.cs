using System.Runtime.CompilerServices;
using Tobii.EyeX;
using Tobii.EyeX.Wpf;

namespace Tobii.EyeX
{
    /// <summary>
    /// Holds no state or members; the constructor has no effect.
    /// </summary>
    public class EventHostingObservable
    {
        public EventHostingObservable()
        {
        }
    }
}
