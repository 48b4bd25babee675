using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Tobii.EyeX.Interaction.Core.Utils.Threading
{
    /// <summary>
    /// A bounded set of thread dispatchers that hands out the least busy one.
    /// </summary>
    public interface IThreadDispatcherPool : IDisposable
    {
        Task Invoke(Action action);

        IThreadDispatcher GetDispatcher(IEnumerable<IThreadDispatcher> tryIgnoreList = null);
    }
}
