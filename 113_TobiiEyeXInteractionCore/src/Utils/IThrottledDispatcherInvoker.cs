/*
 * Throttled invoker whose timer work is bound to a settable WPF Dispatcher.
 */
using System.Windows.Threading;

namespace Tobii.EyeX.Interaction.Core.Utils
{
    public interface IThrottledDispatcherInvoker : IThrottledInvoker
    {
        Dispatcher Dispatcher { get; set; }
    }
}
