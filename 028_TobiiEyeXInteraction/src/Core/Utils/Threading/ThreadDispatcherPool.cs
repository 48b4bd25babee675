/*
 * Hands out dispatchers from a pool that grows lazily up to MaxThreadsCount and prefers idle
 * dispatchers. GetDispatcher runs under _getLock. It first looks for an idle dispatcher outside
 * tryIgnoreList, then creates a new one while the pool is below the limit. As a last resort it
 * returns the least-queued dispatcher in the whole pool, which may be one of the ignored ones.
 */
namespace Tobii.EyeX.Interaction.Core.Utils.Threading
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Tobii.Tech.NETCommon.ClrExtensions;

    public class ThreadDispatcherPool : DisposableBaseWithoutFinalizer, IThreadDispatcherPool, IDisposable
    {
        private readonly List<ThreadDispatcher> _pool = new List<ThreadDispatcher>();
        private readonly object _getLock = new object();
        public ThreadDispatcherPool(int maxThreadsCount = 4, ApartmentState apartmentState = ApartmentState.MTA)
        {
            if (maxThreadsCount <= 0)
            {
                throw new ArgumentException("MaxThreadsCount cannot be less than 1");
            }

            Apartment = apartmentState;
            MaxThreadsCount = maxThreadsCount;
        }
        public ApartmentState Apartment { get; private set; }
        public int MaxThreadsCount { get; private set; }

        public Task Invoke(Action action)
        {
            return GetDispatcher().Invoke(action);
        }

        public IThreadDispatcher GetDispatcher(IEnumerable<IThreadDispatcher> tryIgnoreList = null)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().ToString());
            }

            lock (_getLock)
            {
                List<ThreadDispatcher> threadsToSearch = _pool;
                if (tryIgnoreList != null)
                {
                    threadsToSearch = _pool
                        .Where(t => !(tryIgnoreList.Contains(t)))
                        .ToList();

                    //no thread available that are excluded in the ignore list
                    if (!threadsToSearch.Any() && _pool.Count == MaxThreadsCount)
                    {
                        threadsToSearch = _pool;
                    }
                }

                ThreadDispatcher dispatcher = threadsToSearch.FirstOrDefault(t => !t.IsBusy);
                if (dispatcher != null)
                {
                    return dispatcher;
                }

                if (_pool.Count < MaxThreadsCount)
                {
                    dispatcher = new ThreadDispatcher(Apartment);
                    _pool.Add(dispatcher);
                    return dispatcher;
                }

                // For example, four busy dispatchers with 3, 1, 2 and 1 queued tasks: the stable
                // sort returns the second one, which is the first with 1.
                return _pool.OrderBy(t => t.TasksInQueue).First();
            }
        }

        protected override void DisposeManagedResources()
        {
            // Each dispatcher's Dispose joins its thread, so this call blocks until all workers
            // stop.
            _pool.ForEach(t => t.Dispose());
            _pool.Clear();
            base.DisposeManagedResources();
        }
    }
}
