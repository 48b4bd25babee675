using System.Windows.Threading;

namespace Tobii.EyeX.Common.Threading
{
    /// <summary>
    /// Gives services the dispatcher of the application's UI thread.
    /// </summary>
    public interface IUiDispatcherProvider
    {
        Dispatcher UiDispatcher { get; }
    }
}
