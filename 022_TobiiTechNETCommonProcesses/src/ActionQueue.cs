using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Tobii.Tech.NETCommon.Processes
{
    /// <summary>
    /// Runs the added actions one after another, in the order added, on a thread of its own. Init starts the
    /// thread; Reset drops what has not run yet and stops it (a later Init starts afresh).
    /// </summary>
    public class ActionQueue : IActionQueue
    {
        private readonly object _lock = new object();
        private BlockingCollection<Action> _actions;
        private CancellationTokenSource _cancellation;
        private Thread _thread;

        public void Init()
        {
            lock (_lock)
            {
                if (_actions != null)
                {
                    return;
                }

                _actions = new BlockingCollection<Action>();
                _cancellation = new CancellationTokenSource();
                var actions = _actions;
                var token = _cancellation.Token;
                _thread = new Thread(() => Run(actions, token)) { IsBackground = true, Name = "ActionQueue" };
                _thread.Start();
            }
        }

        public void Add(Action action)
        {
            lock (_lock)
            {
                _actions?.Add(action);
            }
        }

        public void Reset()
        {
            lock (_lock)
            {
                if (_actions == null)
                {
                    return;
                }

                _cancellation.Cancel();
                _actions.CompleteAdding();
                _actions = null;
            }
        }

        public void CheckIfCurrentThreadEqualsExecThread()
        {
            if (Thread.CurrentThread != _thread)
            {
                throw new InvalidOperationException("Called outside the action queue's thread.");
            }
        }

        private static void Run(BlockingCollection<Action> actions, CancellationToken token)
        {
            try
            {
                foreach (var action in actions.GetConsumingEnumerable(token))
                {
                    action();
                }
            }
            catch (OperationCanceledException)
            {
            }
        }
    }
}
